/*
 * Exercises the anti-cheat ObscuredDouble next to a plain double. Start logs a value and its
 * encrypted form, runs arithmetic on an obscured progress value after changing the key, then
 * zeroes both fields. UseRegular and UseObscured each add a random -10 to 50 to one field, reset
 * the other to 11 and record which one is in use.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class ObscuredDoubleTest : MonoBehaviour
{

	internal ObscuredDouble obscuredPreciseHealthBar = 11d;

	internal double preciseHealthBar = 11d;

	internal bool useRegular = true;

	private void Start()
	{
		Debug.Log("===== ObscuredDoubleTest =====\n");
	
		ObscuredDouble.SetNewCryptoKey(404);
	
		preciseHealthBar = 99.9999999;
	
		Debug.Log("Original health bar:\n" + preciseHealthBar);
	
		obscuredPreciseHealthBar = (ObscuredDouble)preciseHealthBar;
	
		Debug.Log("How your health bar is stored in memory when obscured:\n" + obscuredPreciseHealthBar.GetEncrypted());
		
		double maxGoal = 100D;
		ObscuredDouble currentProgress = 60.323145677;
        ObscuredDouble.SetNewCryptoKey(666);
        // Trace: 60.323145677 becomes 61.323145677 after the increment, then 59.323145677, then
        // 58.323145677 after the decrement; progress is 100 minus that (41.676854323), and
        // needMore comes back to 58.323145677.
        currentProgress = (double)++currentProgress - 2;
        --currentProgress;
        currentProgress = maxGoal - (double)currentProgress;
        var needMore = maxGoal - (double)currentProgress;
        Debug.Log("Level progress: " + currentProgress + "%, until finish: " + needMore + "%");

		obscuredPreciseHealthBar = preciseHealthBar = 0;
	}

	public void UseRegular()
	{
		useRegular = true;
		preciseHealthBar += Random.Range(-10f, 50f);
		obscuredPreciseHealthBar = 11d;
		Debug.Log("Try to change this double in memory:\n" + preciseHealthBar);
	}

	public void UseObscured()
	{
		useRegular = false;
		obscuredPreciseHealthBar += Random.Range(-10f, 50f);
		preciseHealthBar = 11d;
		Debug.Log("Try to change this double in memory:\n" + obscuredPreciseHealthBar);
	}
}

/*
 * Keeps per-bonus recharge timers in a static array, loaded from StorageProperty and written back
 * on disable or app pause. The array outlives instances, so storage is read only while it is null.
 * Recharge clears the stored data and reloads. UseBonus restamps an entry with the current time,
 * while GetDeltaBonus and IsCanBonus read the entry's secondsTimeDelta.
 */
using System.Linq;
using UnityEngine;

public class StartTimeBonusManager : MonoBehaviour
{
    private static StorageProperty.StartLevelTimeBonusDetail [] _timeBonus;

	private void Awake ()
	{
        _Load();
    }

    public void OnDisable ()
    {
        _Save();
    }

    public void OnApplicationPause (bool pauseStatus)
    {
        if (pauseStatus)
        {
            _Save();
        }
    }

    public void Recharge ()
    {
       StorageProperty.ClearTimeBonus();
       // Nulling the array makes _Load read storage again instead of keeping the old entries.
       _timeBonus = null;

       _Load();
    }

    private void _Load ()
    {
        // Загружаем
        if (_timeBonus == null && Ref.storage != null)
        {
            _timeBonus = Ref.storage.GetTimeBonus();
        }
    }

    private void _Save ()
    {
        // Загружаем если не загружено
        _Load();

        StorageProperty.StaticSetTimeBonus(_timeBonus);
    }

    public double GetDeltaBonus (string id)
    {
        var bonus = _timeBonus.FirstOrDefault (x => x.id == id);

        // An entry with a null or empty id counts as absent and gives 0.
        if (string.IsNullOrEmpty(bonus.id) == false)
        {
            return bonus.secondsTimeDelta;
        }

        return 0;
    }

    public bool IsCanBonus (string id)
    {
        var bonus = _timeBonus.FirstOrDefault(x => x.id == id);
        var bonusDetail = Labels.startBonus.FirstOrDefault(x => x.id == id);

        if (string.IsNullOrEmpty(bonus.id) == false && bonusDetail != null)
        {
            // For example, a delta of 3600 with a timeRechargeFactor of 1800 returns true, while
            // 1799 would not.
            return bonus.secondsTimeDelta >= bonusDetail.timeRechargeFactor;
        }

        return false;
    }

    public void UseBonus (string id)
    {
        int index = System.Array.FindIndex(_timeBonus, x => x.id == id);

        if (index != -1)
        {
            // Replaces the entry with one stamped at the current UTC ticks, restarting its
            // recharge; an unknown id changes nothing.
            _timeBonus[index] = new StorageProperty.StartLevelTimeBonusDetail(_timeBonus[index].id, System.DateTime.UtcNow.Ticks);
        }
    }
}

using UnityEngine;

/// <summary>
/// Icon of an active bonus in the bonus bar.
/// </summary>
public class Bonus : MonoBehaviour
{
    /// <summary>
    /// The bonus is used up: GameScreen has already broken the icon into pixels, so it goes.
    /// </summary>
    public void OnDie()
    {
        Destroy(gameObject);
    }
}

/*
 * An enemy that never moves on its own and dies silently when its pixel is blocked and it cannot
 * snap to a nearby one.
 */
using UnityEngine;

//<summary>Внезапно остановка</summary>
public class StopEnemy : Enemy
{
    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            SideBorder border = TrySnapToNearPixel();
            if (border == SideBorder.NONE)
            {
                OnDie();
            }
        }
    }

    /// <summary>
    /// An empty override, so the base class's per-tick behaviour does not run for this enemy.
    /// </summary>
    protected override void OnTick()
    {


    }

    protected override string GetSound_EnemyDie()
    {
        return null;
    }
}

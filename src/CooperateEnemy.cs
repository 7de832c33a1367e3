using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Diagonal bouncer that LevelManager gathers with the others of its kind every few seconds by
/// sending them all toward their common centre.
/// </summary>
public class CooperateEnemy : Enemy
{
    public static List<CooperateEnemy> insts = new List<CooperateEnemy>();

    protected override void OnAwake()
    {
        base.OnAwake();
        insts.Add(this);
        rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        insts.Remove(this);
    }

    public void MoveTo(Vector3 target)
    {
        rigidbody.velocity = SnapSide8Velocity(target - transform.position, speed);
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            SideBorder side = TrySnapToNearPixel();
            if (side != SideBorder.NONE)
            {
                rigidbody.velocity = BounceVelocity(side, rigidbody.velocity);
            }
            else
            {
                OnDie();
            }
        }
    }
}

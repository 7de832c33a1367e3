/*
 * Enemy that follows open grid pixels, correcting its course each tick and calling ChangeRotate
 * every fourth tick.
 */
using UnityEngine;

public class PerimeterEnemy : Enemy
{
    private int _changeRotateGapCounter;
    private int _changeRotateGapCounterMax = 4;

    protected override void OnAwake()
    {
        base.OnAwake();

        // The random start in 0..3 staggers the rotation: a start of 3 calls ChangeRotate on the
        // first tick, a start of 0 on the fourth.
        _changeRotateGapCounter = Random.Range(0, _changeRotateGapCounterMax);
        rigidbody.velocity = SQUARE[Random.Range(0, SQUARE.Length)] * speed;
        ChangeRotate();
    }

    protected override void OnTick()
    {
        IntVector2 point = Ref.gridLevel.GetLocalByGlobal(transform.position);
        // When off the grid or not on an open diagonal pixel, it snaps to an open pixel and steers
        // with MoveVelocity from the new cell. It dies only if snapping fails while not on a pixel
        // at all.
        if (!Ref.gridLevel.IsPixel(point) || !Ref.gridLevel.IsOpenDiagonalPixel(point))
        {
            Enemy.SideBorder side = TrySnapToNearOpenPixel();

            if (side != SideBorder.NONE)
            {
                point = Ref.gridLevel.GetLocalByGlobal(transform.position);

                rigidbody.velocity = MoveVelocity(point, rigidbody.velocity, speed);
            }
            else if (!Ref.gridLevel.IsPixel(point))
                OnDie();
        }

        if (++_changeRotateGapCounter % _changeRotateGapCounterMax == 0)
            ChangeRotate();
    }

    void OnCollisionStay(Collision collision)
    {
        rigidbody.velocity = SQUARE[Random.Range(0, SQUARE.Length)] * speed;
    }

    /// <summary>
    /// Empty override: this type reacts to the grid only in OnTick.
    /// </summary>
    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
    }
}

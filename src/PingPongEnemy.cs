/*
 * Enemy that travels diagonally and bounces off grid borders, optionally calling ChangeRotate; the
 * rotate sign is picked at random on wake.
 */
using UnityEngine;

public class PingPongEnemy : Enemy
{
    public bool isRotate;

    protected override void OnAwake()
    {
        base.OnAwake();

        rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
        rotate *= Random.value > 0.5f ? 1 : -1;

        if (isRotate)
            ChangeRotate();
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            Enemy.SideBorder side = TrySnapToNearPixel();

            if (side != SideBorder.NONE)
            {
                // BounceVelocity reflects the velocity off the side that TrySnapToNearPixel
                // reported; a failed snap kills the enemy instead.
                rigidbody.velocity = BounceVelocity(side, rigidbody.velocity);
                if (isRotate)
                    ChangeRotate();
            }
            else
                OnDie();
        }
    }

    void OnCollisionExit(Collision collision)
    {
        // After a physics contact ends, the velocity is realigned with SnapSide8Velocity at speed.
        rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
        if (isRotate)
            ChangeRotate();
    }
}

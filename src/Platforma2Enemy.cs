/*
 * Enemy that slides only left or right and follows the nearest PingPongEnemy that is heading
 * toward it vertically. On contact it flips the other body's vertical velocity. OnTick steers, and
 * OnPixel picks a new random side at grid borders.
 */
using UnityEngine;

public class Platforma2Enemy : Enemy
{
    private int _direction;

    /// <summary>
    /// Index 0 is right and index 1 is left.
    /// </summary>
    private Vector2[] DIRECTION = new Vector2[]
    {
        new Vector2(1, 0),
        new Vector2(-1, 0)
    };

    protected override void OnStart()
    {
        base.OnStart();

        _lastPosition = transform.position;

        _SetRandomSide();
    }

    protected override void OnTick()
    {
        Enemy nearEnemy = _GetNear();
        if (nearEnemy != null)
        {
            float dx = nearEnemy.transform.localPosition.x - transform.localPosition.x;
            // Steers only while the target is more than 72 units away horizontally; inside that
            // band the current velocity is kept.
            if (Mathf.Abs(dx) > 64 + 8)
            {
                rigidbody.velocity = DIRECTION[dx > 0 ? 0 : 1] * speed;
                
            }
        }
    }

    Enemy _GetNear()
    {
        Enemy res = null;
        float min = float.MaxValue;

        foreach (var enemy in Enemy.enemyInsts)
        {
            if (enemy is PingPongEnemy)
            {
                float dy = transform.localPosition.y - enemy.transform.localPosition.y;

                // dy and the enemy's vertical velocity share a sign when the enemy moves toward
                // this one, for example when this one is above (dy > 0) and the enemy is rising.
                // Among these, the smallest |dy| wins; note that Mathf.Sign(0) is 1.
                if (Mathf.Sign(dy) == Mathf.Sign(enemy.rigidbody.velocity.y) && Mathf.Abs(dy) < min)
                {
                    res = enemy;
                    min = Mathf.Abs(dy);
                }
            }
        }

        return res;
    }

    void _SetRandomSide()
    {
        rigidbody.velocity = _GetRandomSide();
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            Enemy.SideBorder side = TrySnapToNearPixel();

            // After snapping back from a missing or armored pixel, a new random side is chosen; if
            // no side is found, it dies.
            if (side != SideBorder.NONE)
                _SetRandomSide();
            else
                OnDie();
        }
    }

    Vector2 _GetRandomSide()
    {
        return DIRECTION[Random.Range(0, DIRECTION.Length)] * speed;
    }

    void OnCollisionEnter(Collision collision)
    {
        var other = collision.rigidbody;
        // Mirrors the other body's vertical velocity and zeroes z, keeping its horizontal speed.
        other.velocity = new Vector3(other.velocity.x, -other.velocity.y, 0);
    }

    GameObject _RayCast(Vector2 start, Vector2 direction, float distane)
    {
        RaycastHit hit;
        if (Physics.Raycast(start, direction, out hit, distane, 1 << LayerMask.NameToLayer("TriggerOnly")))
        {
            return hit.collider.gameObject;
        }
        return null;
    }
}

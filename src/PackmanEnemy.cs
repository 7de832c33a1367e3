/*
 * Enemy that wanders the grid in random directions taken from the base SQUARE array. It can also
 * fire projectiles on a timer, and in collect mode it steers toward trigger objects it can reach
 * along a clear grid line. OnStart starts two self-rescheduling chains: one picks a new random
 * direction every `time` seconds, the other spawns a projectile from Ref.pool every attackInterval
 * plus up to one second. OnPixel handles running into missing or armored pixels. OnTick does the
 * collect-mode search, and OnTriggerStay removes SimpleEnemy objects that come within 21 units.
 */
using UnityEngine;

public class PackmanEnemy : Enemy
{
    private tk2dSpriteAnimator _sprite;
    private int _direction;

    /// <summary>
    /// Настройки
    /// </summary>
    public bool isRotateSide = false;
    public GameObject prefab;
    public float time = 2;
    public float attackInterval = 1;
    public bool isCollectPoint = false;
    /// <summary>
    /// Indexed by _direction in OnTick as right, left, up and down; the collect search steps
    /// through these in order.
    /// </summary>
    private Vector2[] DIRECTION = new Vector2[]
    {
        new Vector2(1, 0),
        new Vector2(-1, 0),
        new Vector2(0, 1),
        new Vector2(0, -1),
    };

    protected override void OnAwake()
    {
        base.OnAwake();

        _sprite = GetComponent<tk2dSpriteAnimator>();
    }

    protected override void OnStart()
    {
        base.OnStart();

        _lastPosition = transform.position;

        if (_sprite != null)
            _sprite.Play();

        _SetRandomSideInvoke();
        // The shot chain reschedules itself only from inside _AttackInterval, so it stops on the
        // first call made while prefab is null.
        Invoke(_AttackInterval, attackInterval);
    }

    void _AttackInterval()
    {
        if (prefab != null)
        {
            Transform projectile = Ref.pool.Spawn(prefab.transform);
            projectile.parent = enemyContainer;
            projectile.position = transform.position;
            // The projectile gets, through SendMessage, the direction AngleTo2 returns for this
            // object's z rotation plus 180 degrees.
            projectile.gameObject.SendMessage("SetSide", ClassExtension.AngleTo2(transform.eulerAngles.z + 180));

            Invoke(_AttackInterval, attackInterval + Random.value);
        }
    }

    void _SetRandomSideInvoke()
    {
        _SetRandomSide();

        // With a time of zero or less, the random direction is picked only once.
        if (time > 0)
            Invoke(_SetRandomSideInvoke, time);
    }

    void _SetRandomSide()
    {
        rigidbody.velocity = _GetRandomSide();

        if (isRotateSide)
            transform.localRotation = Quaternion.Euler(0, 0, rigidbody.velocity.Angle2D() + 180);
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            // The pixel under the enemy is missing or armored, so it tries to snap back to a
            // nearby pixel. If a border side is found it picks a new random direction; otherwise
            // it dies.
            Enemy.SideBorder side = TrySnapToNearPixel();

            if (side != SideBorder.NONE)
                _SetRandomSide();
            else
                OnDie();
        }
    }

    protected override void OnTick()
    {
        if (isCollectPoint)
        {
            // Probes the direction after the stored one. Example: with _direction 0 it tests
            // DIRECTION[1], left; on a miss _direction becomes 1 and the next tick tests up. On a
            // hit _direction is unchanged, so the same direction is probed again next tick.
            int dir = (_direction + 1) % DIRECTION.Length;
            GameObject target = _RayCast(transform.position, DIRECTION[dir], 1000);

            if (target != null)
            {
                // Heads for the hit object only when every grid cell between here and that
                // object's cell is present and unarmored.
                if (_IsRayFree(new IntVector2(DIRECTION[dir]), Ref.gridLevel.GetLocalByGlobal(target.transform.position)))
                {
                    rigidbody.velocity = DIRECTION[dir] * speed;
                    if (isRotateSide)
                        transform.localRotation = Quaternion.Euler(0, 0, rigidbody.velocity.Angle2D() + 180);
                }
            }
            else
            {
                _direction = dir;
            }
        }
    }

    bool _IsRayFree(IntVector2 delta, IntVector2 end)
    {
        // Walks at most 20 cells along delta, starting at the enemy's own cell (i = 0). Reaching
        // the end cell returns true and meeting a missing or armored cell first returns false;
        // running out of steps also counts as free.
        for (int i = 0; i < 20; i++)
        {
            GridLevel.GridPixel pixel = Ref.gridLevel.GetPixel(pixelPosition + delta * i);
            if (pixel.pos == end)
            {
                return true;
            }
            if (!pixel.isExists || pixel.isArmor)
            {
                return false;
            }
        }
        return true;
    }

    Vector2 _GetRandomSide()
    {
        return SQUARE[Random.Range(0, SQUARE.Length)] * speed;
    }

    void OnTriggerStay(Collider other)
    {
        if (isCollectPoint)
        {
            SimpleEnemy simpleEnemy = other.gameObject.GetComponent<SimpleEnemy>();
            if (simpleEnemy != null)
            {
                if ((simpleEnemy.transform.position - transform.position).magnitude < 21)
                {
                    Destroy(simpleEnemy.gameObject);
                }
            }
        }
    }

    GameObject _RayCast(Vector2 start, Vector2 direction, float distane)
    {
        RaycastHit hit;
        // Only colliders on the TriggerOnly layer can be hit; the mask is a single bit shifted to
        // that layer's index.
        if (Physics.Raycast(start, direction, out hit, distane, 1 << LayerMask.NameToLayer("TriggerOnly")))
        {
            return hit.collider.gameObject;
        }
        return null;
    }
}

/*
 * Enemy that moves left or right and fires projectiles from Ref.pool. It picks a new random side
 * every `time` seconds and whenever it hits a grid border. OnStart starts both timed chains, and
 * each chain reschedules itself.
 */
using UnityEngine;

public class PlatformaEnemy : Enemy
{
    private int _direction;

    /// <summary>
    /// Настройки
    /// </summary>
    public GameObject prefab;
    public float time = 2;
    public float attackInterval = 1;
    private Vector2[] DIRECTION = new Vector2[]
    {
        new Vector2(1, 0),
        new Vector2(-1, 0),
    };

    protected override void OnStart()
    {
        base.OnStart();

        _lastPosition = transform.position;

        _SetRandomSideInvoke();
        Invoke(_AttackInterval, attackInterval);
    }

    void _AttackInterval()
    {
        if (prefab != null)
        {
            Transform projectile = Ref.pool.Spawn(prefab.transform);
            projectile.parent = enemyContainer;
            projectile.position = transform.position;
            // Fires along AngleTo2 of the z rotation plus 180 degrees. The next shot comes after
            // attackInterval plus up to 0.2 s, and none is scheduled once prefab is null.
            projectile.gameObject.SendMessage("SetSide", ClassExtension.AngleTo2(transform.eulerAngles.z + 180));

            Invoke(_AttackInterval, attackInterval + Random.value * 0.2f);
        }
    }

    void _SetRandomSideInvoke()
    {
        _SetRandomSide();

        // With a time of zero or less, the side is picked only once.
        if (time > 0)
            Invoke(_SetRandomSideInvoke, time);
    }

    void _SetRandomSide()
    {
        rigidbody.velocity = _GetRandomSide();
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            // On a missing or armored pixel it snaps back and picks a new side, or dies when no
            // side is found.
            Enemy.SideBorder side = TrySnapToNearPixel();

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

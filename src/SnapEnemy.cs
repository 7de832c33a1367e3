/*
 * Holds two grid behaviours. SnapEnemy sticks to the nearest non-star enemy flagged isEnemySingly
 * and follows its position each update. When that host is gone or inactive, it awards score at the
 * last host position (at most once per 0.3 s), then either broadcasts OnAnimTo toward a new host
 * or broadcasts OnPreDestroy and destroys itself. SpaceInvEnemy moves horizontally and picks a
 * random side again whenever it hits a blocked pixel it can snap away from.
 */
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

//<summary>Следуем за целью</summary>
public class SnapEnemy : MonoBehaviourExtension
{
    public GameObject target;

    private bool _isReloadStar = true;
    private Vector3 _lastPosition;

    private void OnStart()
    {
        if (target == null)
            _GetNearTarget();
    }

    private bool _GetNearTarget()
    {
        // Candidates are sorted by squared distance, so the closest one wins without computing
        // square roots. Objects carrying a Star component are excluded.
        Enemy tar = Enemy.enemyInsts.Where(x => x.isEnemySingly && x.GetComponent<Star>() == null).OrderBy(x=>(x.transform.position-transform.position).sqrMagnitude).FirstOrDefault();

        target = tar != null ? tar.gameObject : null;

        return target != null;
    }

    private void OnUpdate()
    {
        if (target != null && target.activeSelf)
        {
            transform.position = target.transform.position;
            _lastPosition = transform.position;
        }
        else
        {
            // _isReloadStar stays false until _ReloadStar runs 0.3 s later, so score is awarded at
            // most once per window.
            if (_isReloadStar)
            {
                _isReloadStar = false;
                Ref.level.AnimateToScore(_lastPosition, 25);
                Invoke(_ReloadStar, 0.3f, false);
            }

            if (_GetNearTarget())
                gameObject.BroadcastMessage("OnAnimTo", target.transform);
            else
            {
                gameObject.BroadcastMessage("OnPreDestroy");
                Destroy(gameObject);
            }
        }
    }

    private void _ReloadStar()
    {
        _isReloadStar = true;
    }
}

public class SpaceInvEnemy : Enemy
{
    private int _direction;
    /// <summary>
    /// The only movement choices are right or left. Each is scaled by speed.
    /// </summary>
    private Vector2[] DIRECTION = new Vector2[]{new Vector2(1, 0), new Vector2(-1, 0)};

    public float attackInterval = 1;

    protected override void OnStart()
    {
        base.OnStart();

        GetComponent<tk2dSpriteAnimator>().Play();

        _lastPosition = transform.position;

        _SetRandomSide();

        Invoke(_AttackInterval, attackInterval);
    }

    /// <summary>
    /// Reschedules itself every attackInterval plus up to 0.2 s of random jitter.
    /// </summary>
    private void _AttackInterval()
    {
        Invoke(_AttackInterval, attackInterval + Random.value * 0.2f);
    }

    private void _SetRandomSide()
    {
        rigidbody.velocity = _GetRandomSide();
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            SideBorder border = TrySnapToNearPixel();
            if (border != SideBorder.NONE)
            {
                _SetRandomSide();
            }
            else
            {
                OnDie();
            }
        }
    }

    private Vector2 _GetRandomSide()
    {
        return DIRECTION[Random.Range(0, DIRECTION.Length)]*speed;
    }
}

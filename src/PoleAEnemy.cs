/*
 * Projectile from PoleEnemy that stays tied to a target object, flies off when launched, and fades
 * out before dying. OnTick hides it once the target is gone or inactive. After launch and a short
 * grace period, reaching a missing pixel also hides it.
 */
using UnityEngine;
using Holoville.HOTween;

public class PoleAEnemy : Enemy
{
    public const float TIME_FREE = 0.5f;

    private GameObject _target;
    private bool _isFree = false;
    private bool _isHide = false;

    public void SetTarget(GameObject go)
    {
        _target = go;
    }

    public void SetSide(Vector3 side, Vector3 add)
    {
        rigidbody.isKinematic = false;
        // Physics is turned on, and the velocity becomes the unit side direction at speed plus the
        // extra push passed in.
        rigidbody.velocity = side.normalized * speed + add;

        // Grace period of TIME_FREE seconds before missing pixels can hide it.
        Invoke(() =>
        {
            _isFree = true;
        }, TIME_FREE);
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (_isFree && !pixel.isExists)
        {
            OnHide();
        }
    }

    public void OnHide()
    {
        // _isHide makes repeated calls start only one fade. OnDie runs when the 0.5 s fade to
        // half-transparent white ends.
        if (!_isHide)
        {
            _isHide = true;

            HOTween.To(
                transform.GetComponent<tk2dSprite>(),
                TIME_FREE,
                new TweenParms()
                    .Prop("color", Color.white.SetA(0.5f))
                    .Ease(EaseType.Linear)
                    .OnComplete(OnDie));
        }
    }

    protected override void OnTick()
    {
        if (!_isHide)
        {
            if (_target == null || !_target.activeSelf)
            {
                OnHide();
            }
        }
    }

    protected override string GetSound_EnemyDie()
    {
        return null;
    }
}

/*
 * A pooled enemy that moves in a straight line along the direction given to SetSide. Once it is
 * over a pixel that no longer exists, it fades out over half a second and then returns to the
 * pool.
 */
using UnityEngine;
using Holoville.HOTween;

public class LinerShotEnemy : Enemy
{
  bool _isHide;
  tk2dSprite _sprite;

  protected override void OnAwake()
  {
    base.OnAwake();
    _sprite = GetComponent<tk2dSprite>();
  }

  public void OnSpawned()
  {
    // Pooled instances are reused, so each spawn restores the hidden flag and full alpha.
    _isHide = false;
    _sprite.color = _sprite.color.SetA(1);
  }

  public void SetSide(Vector2 dir)
  {
    rigidbody.velocity = dir * speed;
  }

  protected override void OnPixel(GridLevel.GridPixel pixel)
  {
    if (!pixel.isExists)
    {
      OnHide();
    }    
  }

  public void OnHide()
  {
    // The flag stops repeated missing-pixel checks from starting more fades.
    if (!_isHide)
    {
      _isHide = true;
      HOTween.To(_sprite, 0.5f, new TweenParms().Prop("color", _sprite.color.SetA(0)).Ease(EaseType.Linear).OnComplete(_Destroy));
    }
  }

  void _Destroy()
  {
    Ref.pool.Despawn(transform);
  }
}

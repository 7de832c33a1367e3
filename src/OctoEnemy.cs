/*
 * Runs an enemy that detaches from its parent and enters at the left or right edge of the camera
 * view. Its height is random but kept 100 units inside the top and bottom, and it drifts up and
 * down without end. It loops through a cycle chained with Invoke: wait at the back, straighten,
 * come to the front with colliders on and bones curled, straighten again, then sink back with
 * colliders off and the sway restarted. Each step waits for its tween plus 0.1 second, and kills
 * the body and bone tweens it replaces.
 */
using UnityEngine;
using System.Linq;
using Holoville.HOTween;

public class OctoEnemy : Enemy
{
  Transform _body;
  Transform[] _bone;
  tk2dSprite[] _sprites;
  tk2dSprite[] _spritesDeep;
  BoxCollider[] _colliders;
  int[] _baseOrders;

  /// <summary>
  /// This is the delay before the first show and the scale of the random pause in _EndBack. Methods
  /// that declare a local _time use their own value instead.
  /// </summary>
  private float _time = 5;

  protected override void OnAwake()
  {
    base.OnAwake();
    _bone = new Transform[3];
    _body = transform.FindChild("Body");
    _bone[0] = transform.FindChild("Body/Bone");
    _bone[1] = transform.FindChild("Body/Bone/Bone");
    _bone[2] = transform.FindChild("Body/Bone/Bone/Bone");
    _sprites =  GetComponentsInChildren<tk2dSprite>();
    _colliders = GetComponentsInChildren<BoxCollider>();
    // Only sprites named "Sprite" change depth; _baseOrders holds their base order, indexed to
    // match _spritesDeep.
    _spritesDeep = _sprites.Where(x => x.gameObject.name == "Sprite").ToArray();
    _baseOrders = _spritesDeep.Select(x =>
    {
      return x.SortingOrder;
    }).ToArray();
    _isDisableWhenWin = false;
  }

  float _min;
  float _max;
  protected override void OnStart()
  {
    base.OnStart();
    transform.parent = null;
    Rect _rect = Ref.levelCamera.view;
    // Heights are drawn from 100 above the view's bottom edge to 100 below its top.
    _min = _rect.y + 100;
    _max = _rect.y + _rect.height - 100;
    if (Random.value > 0.5f)
    {
      transform.position = new Vector3(_rect.x, Random.Range(_min, _max), 0);
    }
    else
    {
      transform.position = new Vector3(_rect.x + _rect.width, Random.Range(_min, _max), 0);
      transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
    }
    transform.localScale = Vector3.one * 0.75f;

    _SendBack();
    _BodyAnimate();
    _Move();

    Invoke(_StartShow, _time);
  }

  void _Move()
  {
    // SpeedBased makes 300 a speed, so each leg's duration depends on its distance. OnComplete
    // starts the next leg to a new random height at the same x.
    HOTween.To(transform, 300.0f, new TweenParms().SpeedBased().OnComplete(_Move).Ease(EaseType.EaseInOutSine)
        .Prop("position", new Vector3(transform.position.x, Random.Range(_min, _max), 0)));
  }


  void _StartShow()
  {
    float _time = 0.5f + Random.value * 0.5f;
    HOTween.Kill(_body);
    HOTween.To(_body, _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, 0)));
    for (int i = 0; i < _bone.Length; i++)
    {
      HOTween.Kill(_bone[i]);
      HOTween.To(_bone[i], _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, 0)));
    }
    Invoke(_Show, _time + 0.1f);
  }
  
  void _Show()
  {
    float _time = 0.5f + Random.value * 0.5f;
    // Coming forward gives full scale, colliders on and base sorting; the body turns to 274
    // degrees and the bones curl to 0, -45 and -85.
    _SendFront();
    HOTween.Kill(_body);
    HOTween.To(_body, _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, 274))); 
    for (int i = 0; i < _bone.Length; i++)
    {
      float _angle = 0;
      if (i == 1)
      {
        _angle = -45;
      }
      else if (i == 2)
      {
        _angle = -85;
      }
      HOTween.Kill(_bone[i]);
      HOTween.To(_bone[i], _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, _angle)));
    }
    Invoke(_StartBack, _time + 0.1f);
  }

  void _StartBack()
  {
    float _time = 0.5f + Random.value * 0.5f;
    HOTween.Kill(_body);
    HOTween.To(_body, _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, 0)));
    for (int i = 0; i < _bone.Length; i++)
    {
      HOTween.Kill(_bone[i]);
      HOTween.To(_bone[i], _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, 0)));
    }
    Invoke(_Back, _time + 0.1f);
  }

  void _Back()
  {
    float _time = 0.7f + Random.value * 0.5f;
    _SendBack();
    _BodyAnimate();
    HOTween.Kill(_body);
    HOTween.To(_body, _time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, 315))); 
    Invoke(_EndBack, _time + 0.1f);
  }

  void _EndBack()
  {
    // With _time at 5, the pause before the next show lasts 0.5 to 5.5 seconds.
    Invoke(_StartShow, _time*Random.value + 0.5f);
  }

  void _SendBack()
  {
    foreach (BoxCollider _collider in _colliders)
    {
      _collider.enabled = false;
    }
    HOTween.To(transform, 0.5f, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localScale", Vector3.one * 0.75f));
    for (int i = 0; i < _spritesDeep.Length; i++ )
    {
      // Lowering each deep sprite's order by 40 draws it further back; base 10 becomes -30, and
      // _SendFront restores it.
      _spritesDeep[i].SortingOrder = _baseOrders[i] - 40;
    }
  }

  void _SendFront()
  {
    foreach (BoxCollider _collider in _colliders)
    {
      _collider.enabled = true;
    }
    HOTween.To(transform, 0.5f, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localScale", Vector3.one));
    for (int i = 0; i < _spritesDeep.Length; i++ )
    {
      _spritesDeep[i].SortingOrder = _baseOrders[i];
    }
  }

  void _BodyAnimate()
  {
    float _time = 0.5f + Random.value * 0.5f;
    for (int i = 0; i < _bone.Length; i++)
    {
      float _angle = -3;
      if (i == 1)
      {
        _angle = -15;
      }
      else if (i == 2)
      {
        _angle = -50;
      }
      // Bones snap to 0 first so the sway always starts straight.
      _bone[i].localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
      HOTween.Kill(_bone[i]);
      // Sway targets are -3, -15 and -50 degrees for bones 0 to 2; _StartShow kills these tweens
      // when it straightens the bones.
      HOTween.To(_bone[i], _time, new TweenParms().Loops(-2, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, _angle)));
    }
  }
  
}

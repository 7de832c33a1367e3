/*
 * Flies an enemy between random points in four strips along the edges of the camera view. It
 * alternates between a background leg (half scale, sort order lowered by 40, collider off, bones
 * fluttering) and a foreground leg (full scale, base order, collider on, bones swept near 180
 * degrees). OnStart builds the strips, sets the background state and starts the first move. Each
 * move's OnComplete calls _CompleteMove, which picks the next target and switches state by reading
 * _isTurbo. OnTick is left empty, so the base per-tick behaviour does not run.
 */
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class FlowerEnemy : Enemy
{
  private tk2dSprite[] _sprites;

  private int[] _baseOrders;

  private Transform[] _bones;

  private Vector3[] _startRotates;

  private Rect _view;

  private Rect[] _rects;

  private int _rectsCounter;

  private Vector3 _target;

  private bool _isTurbo;

  private Tweener _tweenPosition;

  private Tweener _tweenScale;

  protected override void OnAwake()
  {
    base.OnAwake();
    this._bones = this.transform.FindChilds("Bone");
    // Rest pose of each bone as Euler angles, the base for the flutter and the return tween.
    this._startRotates = Enumerable.Select<Transform, Vector3>(_bones, (Transform x) => x.transform.localRotation.eulerAngles).ToArray<Vector3>();
    this._sprites = this.transform.GetComponentsInChildren<tk2dSprite>();
    // Original sorting orders, parallel to _sprites, so _SendFront can restore them exactly.
    this._baseOrders = Enumerable.Select<tk2dSprite, int>(this._sprites, x => x.SortingOrder).ToArray<int>();
  }

  protected override void OnStart()
  {
    base.OnStart();
    // Detaching makes the position tween work in world space, free of any parent movement.
    this.transform.parent = null;
    float stripWidth = 64f;
    this._view = Ref.levelCamera.view;
    // Strips 64 units wide along the left edge, the view.y edge, the right edge and the opposite y
    // edge.
    this._rects = new Rect[]
    {
      new Rect(this._view.x, this._view.y, stripWidth, this._view.height),
      new Rect(this._view.x, this._view.y, this._view.width, stripWidth),
      new Rect(this._view.x + this._view.width - stripWidth, this._view.y, stripWidth, this._view.height),
      new Rect(this._view.x, this._view.y + this._view.height - stripWidth, this._view.width, stripWidth)
    };
    this.transform.localScale = Vector3.one * 0.5f;
    this._SendBack();
    this._StartAnimateFly();
    this._RandomTarget(false);
  }

  protected override void OnTick()
  {
  }

  private void _CompleteMove()
  {
    // Rotation is requested only when entering the foreground leg, because !_isTurbo is read
    // before the state changes.
    this._RandomTarget(!this._isTurbo);
    if (this._isTurbo)
    {
      this._EndAnimateTurbo();
      this._SendBack();
    }
    else
    {
      this._StartAnimateTurbo();
      this._SendFront();
    }
  }

  private void _RandomTarget(bool isRotate)
  {
    // Advances by 1 or 2 modulo 4, so the next strip always differs from the current one; for
    // example 3 + 2 = 5 gives strip 1.
    this._rectsCounter = (this._rectsCounter + UnityEngine.Random.Range(1, 3)) % this._rects.Length;
    Rect rect = this._rects[this._rectsCounter];
    this._target = new Vector3(UnityEngine.Random.Range(rect.x, rect.x + rect.width), UnityEngine.Random.Range(rect.y, rect.y + rect.height), 0f);
    if (this._tweenPosition != null)
      this._tweenPosition.Kill();

    // With SpeedBased the duration argument is a rate: speed for foreground legs, half of it for
    // background legs. The move starts after a 1 second delay and chains to _CompleteMove.
    this._tweenPosition = HOTween.To(this.transform, isRotate ? this.speed : this.speed * 0.5f, new TweenParms().Delay(1f).AutoKill(true).SpeedBased().Ease(EaseType.EaseInOutSine).OnComplete(new TweenDelegate.TweenCallback(this._CompleteMove)).Prop("position", this._target, false));
    if (isRotate)
      this._tweenPosition = HOTween.To(this.transform, 1f, new TweenParms().AutoKill(true).SpeedBased().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0f, 0f, (this.transform.position - this._target).Angle2D())));
  }

  public void OnDrawGizmos()
  {
    // _rects is built in OnStart, so gizmos drawn before that are skipped.
    if (this._rects == null)
      return;
    Gizmos.color = Color.yellow;
    for (int i = 0; i < this._rects.Length; i++)
      Gizmos.DrawWireCube(new Vector3(this._rects[i].x + this._rects[i].width / 2f, this._rects[i].y + this._rects[i].height / 2f, 0f), new Vector3(this._rects[i].width, this._rects[i].height, 0f));
  }

  private void _StartAnimateFly()
  {
    this._isTurbo = false;
    // One shared flutter amplitude between 25 and 50 degrees for all bones.
    float angle = 25f + 25f * UnityEngine.Random.value;
    for (int i = 0; i < this._bones.Length; i++)
    {
      HOTween.Kill(this._bones[i]);
      // Kill first so tweens from the previous state do not fight this one. Each bone swings
      // between rest and rest + angle, with a random period of 1 to 2.5 seconds.
      HOTween.To(this._bones[i], 1f + UnityEngine.Random.value * 1.5f, new TweenParms().Ease(EaseType.EaseInOutSine).Loops(-1, LoopType.YoyoInverse).Prop("localRotation", this._startRotates[i] + new Vector3(0f, 0f, angle), false).AutoKill(true));
    }
  }

  private void _EndAnimateTurbo()
  {
    this._isTurbo = false;
    float time = 1.5f;
    for (int i = 0; i < this._bones.Length; i++)
    {
      HOTween.Kill(this._bones[i]);
      HOTween.To(this._bones[i], time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", this._startRotates[i], false).AutoKill(true));
    }
    // Flutter resumes just after the 1.5 second return to rest has finished.
    this.Invoke(new System.Action(this._StartAnimateFly), time + 0.01f);
  }

  private void _StartAnimateTurbo()
  {
    this._isTurbo = true;
    for (int i = 0; i < this._bones.Length; i++)
    {
      HOTween.Kill(this._bones[i]);
      // Integer Random.Range excludes 30, so each bone aims at a z angle from 150 to 209 degrees.
      HOTween.To(this._bones[i], 0.5f + UnityEngine.Random.value, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0f, 0f, 180 + UnityEngine.Random.Range(-30, 30)), false).AutoKill(true));
    }
  }

  private void _SendBack()
  {
    if (this._tweenScale != null)
      this._tweenScale.Kill();

    this._tweenScale = HOTween.To(this.transform, 0.5f, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localScale", Vector3.one * 0.5f, false).AutoKill(true));
    for (int i = 0; i < this._sprites.Length; i++)
      this._sprites[i].SortingOrder = this._baseOrders[i] - 40;

    // No collisions while in the background; _SendFront turns the collider back on.
    this.collider.enabled = false;
  }

  private void _SendFront()
  {
    HOTween.To(this.transform, 0.5f, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localScale", Vector3.one, false).AutoKill(true));
    for (int i = 0; i < this._sprites.Length; i++)
      this._sprites[i].SortingOrder = this._baseOrders[i];

    this.collider.enabled = true;
  }
}

/*
 * Runs an enemy that drifts diagonally, wags its tail and repeats a timed attack cycle. OnAwake
 * sets a random diagonal velocity and spin direction, finds the child parts, starts an endless
 * tail tween and schedules _StartAttack. The cycle then runs _StartAttack (eye fades in, apple
 * grows, speed drops), _Attack (stretched line shown for one second) and _EndAttack (everything
 * reversed), which schedules _StartAttack again. _speedMax keeps the cruising speed that each
 * attack restores. Hitting pixels or leaving collisions re-snaps the velocity.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class EyeEnemy : Enemy
{
  /// <summary>
  /// Delay before the first attack and between attacks; OnAwake adds Random.value, so the default
  /// of 1 becomes something between 1 and 2 seconds.
  /// </summary>
  public float attackInterval = 1f;

  private Transform _eye;

  private Transform _tail;

  private Transform _apple;

  private Transform _line;

  private Transform _attackPoint;

  private tk2dSprite _eyeSprite;

  private tk2dSprite _appleSprite;

  /// <summary>
  /// Cruising speed captured at awake, the target that _EndAttack tweens speed back to.
  /// </summary>
  private float _speedMax;

  /// <summary>
  /// Endless tail wag, paused while attacking and resumed in _EndAttack.
  /// </summary>
  private Tweener _tweenTail;

  protected override void OnAwake()
  {
    base.OnAwake();
    // Random entry from Enemy.DIAGONAL scaled by speed, so the starting direction is one of those
    // diagonals.
    this.rigidbody.velocity = Enemy.DIAGONAL[UnityEngine.Random.Range(0, Enemy.DIAGONAL.Length)] * this.speed;
    // Flips the sign of rotate with even odds, so spin direction varies per instance.
    this.rotate *= UnityEngine.Random.value <= 0.5f ? -1f : 1f;
    this.attackInterval += UnityEngine.Random.value;
    this._eye = this.transform.FindChild("Eye");
    this._tail = this.transform.FindChild("Tail");
    this._apple = this.transform.FindChild("Apple");
    this._line = this.transform.FindChild("Line");
    this._attackPoint = this.transform.FindChild("AttackPoint");
    this._appleSprite = this._apple.GetComponent<tk2dSprite>();
    this._eyeSprite = this._eye.GetComponent<tk2dSprite>();
    this._eye.gameObject.SetActive(false);
    this._line.gameObject.SetActive(false);
    this._tail.localRotation = UnityEngine.Quaternion.Euler(new Vector3(0f, 0f, -23f));
    // Loops(-1) with Yoyo swings the tail from -23 to 23 degrees and back, 0.3 seconds per swing,
    // without end.
    this._tweenTail = HOTween.To(this._tail, 0.3f, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("localRotation", UnityEngine.Quaternion.Euler(new Vector3(0f, 0f, 23f)), false).Loops(-1, LoopType.Yoyo).AutoKill(true));
    this.ChangeRotate();
    this._speedMax = this.speed;
    this.Invoke(new Action(this._StartAttack), this.attackInterval);
  }

  private void _StartAttack()
  {
    float time = 0.6f;
    this._eye.gameObject.SetActive(true);
    this._eyeSprite.color = Color.white.SetA(0f);
    HOTween.To(this._eyeSprite, time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("color", Color.white, false).AutoKill(true));
    HOTween.To(this._appleSprite, time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("scale", Vector3.one * 2f, false).AutoKill(true));
    // Tweening the speed field alone would not move the body, so _SnapRP runs on every update to
    // rebuild the velocity from the current tweened speed.
    HOTween.To(this, time, new TweenParms().Ease(EaseType.EaseOutQuint).Prop("speed", 0.1f, false).OnUpdate(new TweenDelegate.TweenCallback(this._SnapRP)).AutoKill(true));
    this._tweenTail.Pause();
    // The attack fires once the 0.6 second wind-up tweens are done.
    this.Invoke(new Action(this._Attack), time);
  }

  private void _Attack()
  {
    float time = 1f;
    this._line.gameObject.SetActive(true);
    this._ScaleLine(this._line, this._attackPoint.localPosition, 4000f);
    this.Invoke(new Action(this._EndAttack), time);
  }

  private void _ScaleLine(Transform tr, Vector3 start, float distance)
  {
    tr.localPosition = start;
    // Y scale is distance / 8, so the 4000 passed by _Attack gives a scale of 500.
    tr.localScale = new Vector3(1f, distance / 8f, 1f);
    tk2dSpriteAnimator animator = tr.GetComponent<tk2dSpriteAnimator>();
    // Restarts the line animation from its first frame on every attack.
    animator.PlayFromFrame(0);
  }

  private void _EndAttack()
  {
    float time = 0.4f;
    this._line.gameObject.SetActive(false);
    // The eye fades to zero alpha, and OnComplete receives the eye GameObject in parms[0] and
    // deactivates it.
    HOTween.To(this._eyeSprite, time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("color", Color.white.SetA(0f), false).OnComplete(new TweenDelegate.TweenCallbackWParms(x => (x.parms[0] as GameObject).SetActive(false)), new object[]
    {
      this._eyeSprite.gameObject
    }).AutoKill(true));
    HOTween.To(this._appleSprite, time, new TweenParms().Ease(EaseType.EaseInOutSine).Prop("scale", Vector3.one, false).AutoKill(true));
    HOTween.To(this, time, new TweenParms().Ease(EaseType.EaseOutQuint).Prop("speed", this._speedMax, false).OnUpdate(new TweenDelegate.TweenCallback(this._SnapRP)).AutoKill(true));
    this._tweenTail.Play();
    // Reschedules the next wind-up, closing the attack loop.
    this.Invoke(new Action(this._StartAttack), this.attackInterval);
  }

  protected override void OnPixel(GridLevel.GridPixel pixel)
  {
    // Only a missing pixel or an armor pixel is handled; an existing non-armor pixel is ignored.
    if (pixel.isExists && !pixel.isArmor)
      return;
    // If snapping finds a border side the enemy bounces off it; otherwise it dies.
    Enemy.SideBorder side = this.TrySnapToNearPixel();
    if (side != Enemy.SideBorder.NONE)
    {
      this.rigidbody.velocity = this.BounceVelocity(side, this.rigidbody.velocity);
      this.ChangeRotate();
    }
    else
      this.OnDie();
  }

  private void OnCollisionExit(Collision collision)
  {
    // Re-snaps the velocity to the current speed after any collision ends.
    this.rigidbody.velocity = this.SnapSide8Velocity(this.rigidbody.velocity, this.speed);
    this.ChangeRotate();
  }

  private void _SnapRP()
  {
    this.rigidbody.velocity = this.SnapSide8Velocity(this.rigidbody.velocity, this.speed);
  }
}

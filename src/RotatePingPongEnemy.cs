/*
 * An enemy that moves diagonally and, every attackInterval seconds, slows almost to a stop while
 * its spin builds up to rotateMax. It then speeds up to speedMax and eases back to its minimum
 * speed and spin. On every speed tween update and after each collision, its velocity is snapped to
 * one of eight directions at the current speed.
 */
using Holoville.HOTween;
using UnityEngine;

public class RotatePingPongEnemy : Enemy {
    public float speedMin = 100;
    public float rotateMin = 16;
    public float speedMax = 800;
    public float rotateMax = 50;
    public float rotateInterval = 1;
    public float rotateMoveInterval = 3;
    public float attackInterval = 5;
    
    protected override void OnAwake() {
        base.OnAwake();
        speed = speedMin;
        rotate = rotateMin;
        rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
        Invoke(new System.Action(_Attack_Event), attackInterval);
    }

    protected override void OnPixel(GridLevel.GridPixel pixel) {
        if (!pixel.isExists || pixel.isArmor) {
            SideBorder sideBorder = TrySnapToNearPixel();
            if (sideBorder != SideBorder.NONE) {
                rigidbody.velocity = BounceVelocity(sideBorder, rigidbody.velocity);
            }
            else {
                OnDie();
            }
        }
    }

    void OnCollisionExit(Collision collision) {
        _SnapRP();
    }

    void _SnapRP() {
        rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
    }

    void _Attack_Event() {
        // The next attack is skipped while any tween on this object is still running, but it is
        // always scheduled again.
        if(!HOTween.IsLinkedTo(this)) {
            // The spin reaches rotateMax in 2 s, and only then does the speed-up start. Speed
            // drops to 1 in half that time.
            HOTween.To(this, rotateInterval * 2, new TweenParms().Prop("rotate", rotateMax).AutoKill(true).OnComplete(_StartVelocity_Event));
            HOTween.To(this, rotateInterval, new TweenParms().Prop("speed", 1f).AutoKill(true).OnUpdate(_SnapRP));
        }
        Invoke(new System.Action(_Attack_Event), attackInterval);
    }

    void _StartVelocity_Event() {
        HOTween.To(this, rotateMoveInterval, new TweenParms().Prop("speed", speedMax).OnUpdate(_SnapRP).Ease(EaseType.EaseOutQuint).OnComplete(_EndVelocity_Event));
    }

    void _EndVelocity_Event() {
        HOTween.To(this, rotateInterval, new TweenParms().Prop("speed", speedMin).AutoKill(true).OnUpdate(_SnapRP));
        HOTween.To(this, rotateInterval, new TweenParms().AutoKill(true).Prop("rotate", rotateMin));
    }

    protected override void OnTick() {
    }

    /// <summary>
    /// A line cut across this enemy breaks the player's touch line.
    /// </summary>
    protected override void OnTouchSharpLine(int fingerId, Collider coll) {
        Ref.level.BreakTouchLine(fingerId);
    }
}

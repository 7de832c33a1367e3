/*
 * An enemy that switches on timers between a moving phase and an open phase. _IntervalOpen eases
 * the speed to 0, unfolds both jointed arms and spins four times faster. closeInterval seconds
 * later, _IntervalClose restores speed and spin, folds the arms and schedules the next opening
 * after openInterval. The two methods keep scheduling each other, so the cycle runs for the
 * enemy's whole life.
 */
using Holoville.HOTween;
using UnityEngine;

public class ScaleLinePingPongEnemy : Enemy {
    public float openInterval = 3;
    public float closeInterval = 1;
    public float animTime = 0.5f;
    Transform[][] _joint;
    float _speedMax;
    float _rotateMax;

    protected override void OnAwake() {
        base.OnAwake();
        rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
        // The spin direction is chosen at random, with equal chances for either sign.
        rotate *= Random.value > 0.5f ? 1 : -1;
        _joint = new Transform[2][];
        // Each arm is an outer joint and a nested inner joint. _Close turns them to -140 and 156
        // degrees, and _Open returns both to zero.
        _joint[0] = new[] {transform.FindChild("Joint0"), transform.FindChild("Joint0/Joint")};
        _joint[1] = new[] {transform.FindChild("Joint1"), transform.FindChild("Joint1/Joint")};
        // The limits are captured after the sign flip, so the moving phase keeps the chosen
        // direction.
        _speedMax = speed;
        _rotateMax = rotate;
        Invoke(new System.Action(_IntervalOpen), openInterval);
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

    void _SnapRP() {
        rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
    }

    void _IntervalOpen() {
        // While the speed eases, each update re-snaps the velocity to one of eight directions at
        // the new speed.
        HOTween.To(this, animTime, new TweenParms().Prop("speed", 0f).AutoKill(true).OnUpdate(_SnapRP));
        _Open();
        rotate = _rotateMax * 4;
        Invoke(new System.Action(_IntervalClose), closeInterval);
    }

    void _IntervalClose() {
        HOTween.To(this, animTime, new TweenParms().Prop("speed", _speedMax).AutoKill(true).OnUpdate(_SnapRP));
        _Close();
        rotate = _rotateMax;
        Invoke(new System.Action(_IntervalOpen), openInterval);
    }

    protected void _Close() {
        float time = 0.5f;

        for (var i = 0; i < _joint.Length; i++)
            HOTween.To(_joint[i][0], time, new TweenParms().AutoKill(true).Prop("localRotation", new Vector3(0, 0, -140)));

        for (var i = 0; i < _joint.Length; i++)
            HOTween.To(_joint[i][1], time, new TweenParms().AutoKill(true).Prop("localRotation", new Vector3(0, 0, 156)));
    }

    protected void _Open() {
        float time = 0.5f;

        for (var i = 0; i < _joint.Length; i++)
        for (var j = 0; j < _joint[i].Length; j++)
            HOTween.To(_joint[i][j], time, new TweenParms().AutoKill(true).Prop("localRotation", Vector3.zero));
    }

    void OnCollisionExit(Collision collision) {
        rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
    }

    protected override void OnTick() {
    }
}

/*
 * Enemy that bounces diagonally while it builds a rotating ring of PoleAEnemy poles around itself,
 * then launches them all at once. The attack cycle runs _StartAttack_Event, then _Attack_Event
 * once per pole, then _AttackBoom_Event, which restarts the cycle. OnTick moves the orbiting poles
 * onto the ring on each call. The tweened radius distane and the _pole list are shared between the
 * cycle and OnTick.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class PoleEnemy : Enemy
{
    /// <summary>
    /// PoleDetail is a class, so OnTick can pass its velocity field by ref to SmoothDamp and keep
    /// that value between calls.
    /// </summary>
    public class PoleDetail
    {
        public Transform transform;
        public Vector3 velocity;

        public PoleDetail(Transform transform)
        {
            this.transform = transform;
        }
    }

    public GameObject attackPrefab;
    public float distane;
    public float distaneMax = 150;
    public float attackInterval = 5;
    public float attackSubInterval = 0.5f;
    public bool isDirectionAttack;
    public bool isRotate;
    public float rotatePoleSpeed = -3.2f;
    public float poleMax = 5;
    private float _rotatePole;

    private List<PoleDetail> _pole = new List<PoleDetail>();

    protected override void OnAwake()
    {
        base.OnAwake();

        rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
        rotate *= Random.value > 0.5f ? 1 : -1;

        _StartAttack_Event();

        if (isRotate)
            ChangeRotate();
    }

    void _StartAttack_Event()
    {
        // Grows the ring radius from its current value to distaneMax over attackSubInterval times
        // poleMax; with the defaults that is 0.5 × 5 = 2.5 s.
        HOTween.To(this,
                   attackSubInterval * poleMax,
                   new TweenParms()
                       .AutoKill(true)
                       .Prop("distane", distaneMax));

        Invoke(_Attack_Event, attackInterval);
    }

    void _Attack_Event()
    {
        var pole = Instantiate(attackPrefab) as GameObject;
        Transform tr = pole.transform;
        tr.parent = enemyContainer;
        tr.position = transform.position;
        // Telling the pole its target lets it hide itself once this object is gone or inactive.
        pole.SendMessage("SetTarget", gameObject);

        _pole.Add(new PoleDetail(pole.transform));

        // Once poleMax poles exist (5 by default), the launch follows after attackInterval; until
        // then the next pole comes after attackSubInterval.
        if (_pole.Count >= poleMax)
        {
            Invoke(_AttackBoom_Event, attackInterval);
        }
        else
        {
            Invoke(_Attack_Event, attackSubInterval);
        }
    }

    void _AttackBoom_Event()
    {
        foreach (var pole in _pole)
        {
            // side points from the pole to this enemy's centre.
            var side = (transform.position - pole.transform.position);
            // With isDirectionAttack, the pole also gets this enemy's velocity scaled by the angle
            // to side over 180: nothing when aligned, half at 90 degrees, all of it when opposite.
            var add = isDirectionAttack ? rigidbody.velocity * (Vector3.Angle(rigidbody.velocity, side) / 180) : Vector3.zero;

            pole.transform.GetComponent<PoleAEnemy>().SetSide(side, add);
        }
        // The radius and list reset so the next ring grows from the centre; launched poles are no
        // longer tracked here.
        distane = 0;
        _pole.Clear();

        Invoke(_StartAttack_Event, attackInterval);
    }

    protected override void OnTick()
    {
        _rotatePole += rotatePoleSpeed * Time.deltaTime;

        Vector3 start = transform.position;

        // Spaces the poles evenly, so 4 poles sit π/2 apart. With no poles the loop body never
        // runs.
        float step = Mathf.PI * 2 / _pole.Count;
        for (int i = 0; i < _pole.Count; i++)
        {
            Transform pole = _pole[i].transform;

            float angle = step * i + _rotatePole;

            var end = start + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)).To3() * distane;
            // Each pole eases toward its ring slot with 0.1 s smoothing instead of jumping.
            pole.position = Vector3.SmoothDamp(
                pole.position,
                end,
                ref _pole[i].velocity,
                0.1f);
        }
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            Enemy.SideBorder side = TrySnapToNearPixel();

            if (side != SideBorder.NONE)
            {
                rigidbody.velocity = BounceVelocity(side, rigidbody.velocity);
                if (isRotate)
                    ChangeRotate();
            }
            else
                OnDie();
        }
    }

    protected override void OnDie()
    {
        base.OnDie();

        // Only poles still in the ring get OnHide, and the null check skips destroyed ones.
        foreach (var pole in _pole)
        {
            if (pole.transform != null)
            {
                pole.transform.gameObject.SendMessage("OnHide");
            }
        }
    }

    void OnCollisionExit(Collision collision)
    {
        rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
    }
}

/*
 * Drives a segmented enemy whose head steers along a slowly curving path and whose body segments
 * follow that same path. Each tick the head's velocity angle is turned by a rate whose sign flips
 * every rotateTime, and the head's pose is added to _positions. While fewer than lenStart elements
 * exist, a new segment spawns at _pivotSpawn for every _distanceSpawn of head travel. Each segment
 * then moves forward along the recorded poses until it is within _distanceSpawn of the element
 * ahead. Hitting armor while full makes WORM and SNAKE bite in their own ways, and losing a
 * segment cuts off the rest of the tail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;
using Random = UnityEngine.Random;
using Holoville.HOTween.Core; 

public class SnakeEnemy : Enemy
{
    /// <summary>
    /// One recorded pose of the head; segments copy these poses to trace its path.
    /// </summary>
    public class ElementPosition
    {
        public Vector3 pos;
        public Quaternion rot;

        public ElementPosition(Vector3 pos, Quaternion rot)
        {
            this.pos = pos;
            this.rot = rot;
        }
    }

    /// <summary>
    /// A body element. positionId indexes _positions; -1 (or any negative value) marks the head,
    /// which is never repositioned and counts as the newest pose in _Distance.
    /// </summary>
    private class Element
    {
        public int positionId;
        public Transform transform;
        public GameObject gameObject;
        public Transform[] transformParts;

        public Element(int positionId, Transform transform)
        {
            this.positionId = positionId;
            this.transform = transform;
            gameObject = transform.gameObject;
            transformParts = transform.GetChilds();
        }
    }


    public GameObject trace0;
    public GameObject trace1;
    public GameObject traceEnd;

    /// <summary>
    /// WORM, SNAKE and MURENA react differently to armor pixels, and MURENA also hardens the pixels
    /// under its tail.
    /// </summary>
    public Type type = Type.WORM;
    /// <summary>
    /// Target number of elements, head included. It drops when segments are cut off and grows when
    /// a SNAKE bites.
    /// </summary>
    public int lenStart = 8;
    public int lenMax = 16;

    public float rotateTime = 2;
    public float rotateSpeed = 0.1f;
    private int _rotateSide = 1;
    /// <summary>
    /// Path length that triggers a new segment, and also the gap kept between neighbouring
    /// elements.
    /// </summary>
    private float _distanceSpawn = 25;

    /// <summary>
    /// lenStart as it was at start. WORM only bites while lenStart still equals this, so it stops
    /// once it has lost a segment.
    /// </summary>
    private int _lenStaticStart;
    private List<Element> _elements = new List<Element>();
    private List<ElementPosition> _positions = new List<ElementPosition>();
    private float _distance;
    private Vector3 _pivotSpawn;

    private float _intervalMurena;

    public enum Type
    {
        WORM,
        SNAKE,
        MURENA
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        // Starts on a random diagonal at the base speed.
        rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
        ChangeRotate();
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The head is element 0 with positionId -1, and its first pose seeds the path, so there
        // are two entries by the first tick's growth check.
        _elements.Add(new Element(-1, transform));
        _positions.Add(new ElementPosition(transform.position, transform.localRotation));
        _pivotSpawn = transform.position;

        _lenStaticStart = lenStart;

        // Starts the self-rescheduling toggle that flips the turn direction every rotateTime.
        Invoke(_SetRotateSide, rotateTime);
    }


    protected override void OnTick()
    {
        // A zero deltaTime, such as while paused, skips everything, so no duplicate poses are
        // recorded.
        if (Time.deltaTime > 0)
        {
            // Keeps the speed and advances only the angle. With rotateSpeed 0.1 and deltaTime 0.02
            // the angle moves 0.002 per tick, in whichever direction _rotateSide gives.
            rigidbody.velocity =
                ClassExtension.AngleTo2(rigidbody.velocity.Angle2D() + (rotateSpeed * _rotateSide * Time.deltaTime))*
                rigidbody.velocity.magnitude;
            ChangeRotate();

            // Drops dead segments before placing anything, so the loop below never touches
            // destroyed transforms.
            _CheckTail();

            _positions.Add(new ElementPosition(transform.position, transform.localRotation));

            if (lenStart > _elements.Count)
            {
                // Adds the length of the newest step between the last two poses.
                _distance += (_positions[_positions.Count - 1].pos - _positions[_positions.Count - 2].pos).magnitude;

                if (_distance > _distanceSpawn)
                {
                    _distance = 0;
                    // New segments start at positionId 0, the oldest pose, and then catch up along
                    // the path in the loop below.
                    _elements.Add(new Element(0, _Spawn(_pivotSpawn, _elements.Count)));
                }
            }

            // Each element is placed relative to the one before it. The head's negative id makes
            // _Distance measure to the newest pose.
            Element elementPrev = _elements[0];
            foreach (Element element in _elements)
            {
                if (element.positionId >= 0 && element.positionId < _positions.Count)
                {
                    // Advances the segment until the path distance to the element ahead is at most
                    // _distanceSpawn. With poses 5 apart, a segment settles exactly 5 entries
                    // behind its leader.
                    while (_Distance(element.positionId, elementPrev.positionId) > _distanceSpawn)
                    {
                        if (element.positionId + 1 < _positions.Count)
                            element.positionId++;
                        else
                            break;
                    }

                    ElementPosition pos = _positions[element.positionId];
                    element.transform.position = pos.pos;
                    element.transform.localRotation = pos.rot;
                }

                elementPrev = element;
            }

            // Once the last segment is more than 30 entries into the list, older entries are
            // dropped so the list cannot grow without bound; a full snake that is only a head keeps
            // just its current pose.
            if (_elements.Count > 0 && (_elements[_elements.Count - 1].positionId > 30 || _elements.Count == 1 && _IsSnakeFull()))
                _ClampPositionArray();

            // The MURENA check runs at most every 0.5 s and marks the tail's grid pixel as strong
            // unless it is already built.
            if (type == Type.MURENA)
            {
                _intervalMurena += Time.deltaTime;
                if (_intervalMurena > 0.5f && _elements.Count > 0)
                {
                    _intervalMurena = 0;
                    IntVector2 pos = Ref.gridLevel.GetLocalByGlobal(_elements[_elements.Count - 1].transform.position);
                    if (!Ref.gridLevel.GetPixel(pos).isBuild)
                        Ref.gridLevel.SetPixelToStrong(pos);
                }
            }
        }
    }

    /// <summary>
    /// Returns the summed step lengths along the path from pose id to pose id2. A negative id2
    /// means the last pose, and id &gt;= id2 yields 0.
    /// </summary>
    private float _Distance(int id, int id2)
    {
        if (id2 < 0)
            id2 = _positions.Count - 1;

        float ret = 0;
        for (int i = id + 1; i <= id2; i++)
        {
            ret += (_positions[i - 1].pos - _positions[i].pos).magnitude;
        }

        return ret;
    }

    private void _SetRotateSide()
    {
        _rotateSide = -_rotateSide;
        Invoke(_SetRotateSide, rotateTime);
    }

    /// <summary>
    /// A destroyed segment's GameObject compares equal to null. The first such element is where the
    /// cut happens: every later segment is killed, earlier ones are kept, and lenStart shrinks by
    /// the number removed so they are not regrown.
    /// </summary>
    private void _CheckTail()
    {
        if (_elements.Count > 1)
        {
            int id = -1;
            for (int i = 0; i < _elements.Count; i++)
            {
                if (_elements[i].gameObject == null)
                {
                    id = i;
                    break;
                }
            }

            if (id != -1)
            {
                for (int i = id; i < _elements.Count; i++)
                {
                    if (_elements[i].gameObject != null)
                        _elements[i].gameObject.GetComponent<Enemy>().DieThis(true);
                }

                List<Element> list = new List<Element>();

                for (int i = 0; i < id; i++)
                    list.Add(_elements[i]);

                lenStart -= (_elements.Count - list.Count);
                _elements = list;
            }
        }
    }

    private void _BiteHead()
    {
        if (_elements.Count > 0)
            _BiteAnim(_elements[0], false);
    }

    private void _BiteTail()
    {
        if (lenStart <= _elements.Count)
            _BiteAnim(_elements[_elements.Count - 1], true);
    }

    /// <summary>
    /// Swings the two jaw children in opposite directions by 60 degrees and back (a two-loop yoyo).
    /// isInverse mirrors the swing for the tail, and a jaw that is already tweening is not
    /// restarted.
    /// </summary>
    private void _BiteAnim(Element element, bool isInverse)
    {
        if (element.transformParts.Length > 0)
        {
            Transform part0 = element.transformParts.FirstOrDefault(x => x.name == "Jaw0");
            Transform part1 = element.transformParts.FirstOrDefault(x => x.name == "Jaw1");
            float angle = 60;
            float time = 0.2f;
            int dir = isInverse ? -1 : 1;

            if (part0 != null && part1 != null && !HOTween.IsTweening(part0))
            {
                HOTween.To(part0, time, new TweenParms().AutoKill(true).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, -angle*dir)));
                HOTween.To(part1, time, new TweenParms().AutoKill(true).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).Prop("localRotation", new Vector3(0, 0, angle * dir)));
            }
        }
    }

    /// <summary>
    /// A new segment fades in from transparent white over 0.5 s at the given position under
    /// enemyContainer.
    /// </summary>
    private Transform _Spawn(Vector3 position, int index)
    {
        // Segments alternate between two prefabs by their index, and a new one that completes
        // lenStart uses the end prefab.
        GameObject prefab = index % 2 == 0 ? trace0 : trace1;
        if (_elements.Count == lenStart - 1)
            prefab = traceEnd;

        GameObject trace = Instantiate(prefab) as GameObject;
        Transform traceTrans = trace.transform;
        traceTrans.parent = enemyContainer;
        traceTrans.position = position;

        tk2dSprite sprite = trace.GetComponent<tk2dSprite>();
        sprite.color = Color.white.SetA(0);

        HOTween.To(sprite, 0.5f, new TweenParms().AutoKill(true).Prop("color", Color.white));


        return trace.transform;
    }

    /// <summary>
    /// With only the head left, the path is reset to its current pose. When full, poses older than
    /// the last segment are removed, and every id is shifted down by the same amount so that
    /// relative spacing holds and the head's id stays negative.
    /// </summary>
    private void _ClampPositionArray()
    {
        if (_elements.Count == 1)
        {
            _positions.Clear();
            _positions.Add(new ElementPosition(transform.position, transform.localRotation));
        }

        if (_elements.Count > 0)
            if (_IsSnakeFull())
            {
                int id = _elements[_elements.Count - 1].positionId;

                // While the snake is growing, new segments need the old poses from index 0, so
                // trimming happens only when the snake is full.
                if (id > 0)
                {
                    List<ElementPosition> list = new List<ElementPosition>(_positions.Count);
                    for (int i = id; i < _positions.Count; i++)
                    {
                        list.Add(_positions[i]);
                    }

                    foreach (Element element in _elements)
                        element.positionId -= id;

                    _positions = list;
                }
            }
    }

    private bool _IsSnakeFull()
    {
        return _elements.Count >= lenStart;
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
        if (!pixel.isExists || pixel.isArmor)
        {
            if (_IsSnakeFull())
            {
                if (pixel.isArmor)
                {
                    switch (type)
                    {
                        // WORM bites with head and tail: the armor pixel under the head becomes
                        // normal and the pixel under the tail becomes armor.
                        case Type.WORM:
                            //Кусает
                            if (_lenStaticStart == lenStart)
                            {
                                _BiteHead();
                                Ref.gridLevel.SetPixelToNormal(pixel.pos);
                                _BiteTail();
                                Ref.gridLevel.SetPixelToArmor(
                                    Ref.gridLevel.GetLocalByGlobal(_elements[_elements.Count - 1].transform.position));
                            }
                            break;
                        case Type.SNAKE:
                            //Кусает, увеличивается на один сегмент, не превышая допустимой длины.Кусает головой, растет от хвоста
                            if (lenStart < lenMax && _elements.Count > 0)
                            {
                                _BiteHead();
                                Ref.gridLevel.SetPixelToNormal(pixel.pos);

                                if (_elements.Count > 1)
                                {
                                    Element tail = _elements[_elements.Count - 1];
                                    _elements[_elements.Count - 1] = new Element(tail.positionId, _Spawn(tail.transform.position, _elements.Count - 1));
                                    Destroy(tail.gameObject);
                                }

                                _pivotSpawn = _elements[0].transform.position;
                                _ClampPositionArray();

                                lenStart++;
                            }
                            break;
                    }
                }
            }

            // The pixel is read again because the bite may have changed it. If it is still
            // blocked, the snake bounces off the border it snaps to, or dies if there is none.
            pixel = Ref.gridLevel.GetPixel(pixel.pos);
            if (!pixel.isExists || pixel.isArmor)
            {
                //Змейка отскакивает от углов
                SideBorder border = TrySnapToNearPixel();
                if (border != SideBorder.NONE)
                {
                    rigidbody.velocity = BounceVelocity(border, rigidbody.velocity);
                    ChangeRotate();
                }
                else
                {
                    OnDie();
                }
            }
        }
    }

    protected override void OnDie()
    {
        base.OnDie();

        // Segments with an Enemy component die through it, while plain objects are simply
        // destroyed. Entries already destroyed are skipped.
        foreach (Element element in _elements)
        {
            if (element.gameObject != null)
            {
                Enemy enemy = element.gameObject.GetComponent<Enemy>();
                if (enemy != null)
                    enemy.DieThis(true);
                else
                    Destroy(element.gameObject);

            }
        }
    }

    /// <summary>
    /// After leaving a collision, the velocity is passed through SnapSide8Velocity at the base
    /// speed and the sprite rotation is updated.
    /// </summary>
    private void OnCollisionExit(Collision collision)
    {
        rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
        ChangeRotate();
    }
}

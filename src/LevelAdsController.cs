/*
 * Drives an in-play ad creature. It has a body that steers at constant speed toward the centre of
 * the level's largest empty zone. A hinged chain of word-labelled links, built from the ad's app
 * name, trails behind it, and it carries a banner that turns in 90-degree steps as the heading
 * changes. Awake finds the child transforms and starts looping tweens for the flies, eye, head and
 * a swinging focus point. Start subscribes to zone cuts, which refresh the target a second later.
 * Update spreads its work over a frame cycle whose length _CreateTail sets, so ApplyInPlay or
 * TestCreate must run before Update ticks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;

public class LevelAdsController : MonoBehaviour
{
    public GameObject tail;
    public Vector3 target;

    /// <summary>
    /// Forward speed in units per second along _velocity; SPEED_ROTATE is the angular acceleration,
    /// in degrees per second squared, added to _rotateVelocity.
    /// </summary>
    private float SPEED = 32;
    private float SPEED_ROTATE = 25;

    List<Rigidbody2D> _tails;
    Transform[] _flys;
    Transform _tail;
    Transform _head;
    Transform _eye;
    Transform _focus;
    Rigidbody _rigidbody;

    /// <summary>
    /// _rotate is the heading in degrees about z, and _rotateVelocity is its rate, which Update
    /// clamps to between -15 and 15 degrees per second.
    /// </summary>
    float _rotate;
    float _rotateVelocity;
    ChartboostBanner _banner;
    Transform _trBanner;
    tk2dBaseSprite _icon;
    Vector3 _velocity;
    Vector3 _icon_scale;

    void Awake()
    {
        _flys = transform.FindChilds("Flys").SelectMany(p => p.GetComponentsInChildren<tk2dBaseSprite>()).Select(p => p.transform.parent).ToArray();
        _tail = transform.FindChild("Tail");
        _head = transform.FindChild("Body/Head");
        _eye = _head.FindChild("Eye");

        _focus = transform.FindChild("Focus");
        _rigidbody = rigidbody;

        // The focus swings from x = -200 to +200 and back every 4 seconds, and Update pushes the
        // tail away from it, so the chain sways.
        float _x = 200;
        _focus.localPosition = new Vector3(-_x, _focus.localPosition.y);
        HOTween.To(_focus, 2, new TweenParms().Prop("localPosition", new Vector3(_x, _focus.localPosition.y)).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine));

        _banner = transform.FindChild("Body/AdInPlay").GetComponent<ChartboostBanner>();
        _trBanner = _banner.transform;

        _AnimateFlys();
        _MoveEye();
        _MoveHead();
    }

    protected void Start()
    {
        _icon = _trBanner.FindChild("Icon").GetComponent<tk2dBaseSprite>();
        _icon_scale = _icon.scale;
        Ref.level.event_CutZone += _level_event_CutZone;
        target = _GetTarget();
    }

    void _level_event_CutZone(int fingerId)
    {
        // Several cuts within one second collapse into a single target refresh, because a new
        // Invoke is scheduled only when none is pending.
        if (!IsInvoking("_RefreshTarget"))
        {
            Invoke("_RefreshTarget", 1);
        }
    }

    void _RefreshTarget()
    {
        target = _GetTarget();
    }

    /// <summary>
    /// Builds one hinged link per space-separated word, each hanging from the previous rigidbody,
    /// starting with the Tail child's. Example: a text 40 high gives a sprite 36 high (40 / 2 + 16)
    /// and points at +52 and -52. The form then shifts down by 52, and the joint anchor and spawn
    /// offset sit 104 below the previous link. Consecutive spaces give empty words, which still get
    /// a link.
    /// </summary>
    void _CreateTail(string title)
    {
        _tails = new List<Rigidbody2D>();
        string[] _parts = title.Trim().Split(' ');
        Rigidbody2D _rigit = _tail.rigidbody2D;
        foreach (string _name in _parts)
        {
            Transform _t = ((GameObject)GameObject.Instantiate(tail)).transform;
            Transform _form = _t.FindChild("Form");
            TextMesh _text = _form.FindChild("Text").GetComponent<TextMesh>();
            _text.renderer.sortingOrder = -11;
            _text.text = _name;
            Vector2 _size = _text.renderer.bounds.size.To2();

            tk2dSlicedSprite _sprite = _form.FindChild("Sprite").GetComponent<tk2dSlicedSprite>();
            _sprite.dimensions = _sprite.dimensions.SetY(_size.y / 2 + 16);
            Transform _point0 = _form.FindChild("Point0");
            _point0.localPosition = _point0.localPosition.SetY(_sprite.dimensions.y + 16);
            Transform _point1 = _form.FindChild("Point1");
            _point1.localPosition = _point1.localPosition.SetY(-_sprite.dimensions.y - 16);
            _form.localPosition += new Vector3(0, _point1.localPosition.y, 0);

            HingeJoint2D _joint = _t.GetComponent<HingeJoint2D>();
            _joint.anchor = new Vector3(0, _point1.localPosition.y * 2, 0);
            _joint.connectedBody = _rigit;
            _t.rigidbody2D.position = _rigit.position + new Vector2(0, _point1.localPosition.y * 2);
            _t.rigidbody2D.rotation = 180;
            // The link just made becomes the parent for the next word.
            _rigit = _t.rigidbody2D;
            _tails.Add(_rigit);
        }
        // The frame cycle has one slot per link plus two: one for steering and one for the banner.
        _delayCount = _tails.Count + 2;
    }

    float _sideRotate;
    int _nDelay;
    int _delayCount;
    void Update()
    {
        // With 3 links _delayCount is 5: slots 0 to 2 push links 0 to 2, slot 3 recomputes
        // steering and slot 4 checks the banner.
        _nDelay = (_nDelay += 1) % _delayCount;
        if (_nDelay == _delayCount - 1)
        {
            // The heading is shifted by 45 degrees before bucketing, so quarter 0 covers 45 to 135
            // degrees and quarter 1 covers 135 to 225. For z = 200 this gives floor(155 / 90) = 1,
            // and the banner turns to -180 degrees.
            float _quarter = Mathf.Floor(_NormAngle(_rigidbody.rotation.eulerAngles.z - 45) / 90);
            if (_quarter != _quarterBanner)
            {
                _quarterBanner = _quarter;
                // The running banner tween is killed first so two tweens never drive its rotation
                // at once.
                HOTween.Kill(_trBanner);
                HOTween.To(_trBanner, 1, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, -_quarter * 90 - 90))).Ease(EaseType.EaseInOutSine).AutoKill(true));
                // The icon is reset to its base scale before each pulse to 0.9 and back, so an
                // interrupted pulse does not leave it smaller.
                _icon.scale = _icon_scale;
                HOTween.To(_icon, 0.5f, new TweenParms().Prop("scale", _icon_scale * 0.9f).Ease(EaseType.EaseInOutSine).Loops(2, LoopType.Yoyo).AutoKill(true));
            }
        }
        else if (_nDelay == _delayCount - 2)
        {
            // The +90 offset makes heading 0 point along +y, so _rotate = 0 gives _velocity (0, 1,
            // 0).
            float _radians = (_rotate + 90) * Mathf.Deg2Rad;
            _velocity = new Vector3(Mathf.Cos(_radians), Mathf.Sin(_radians), 0);
            // The sign of the cross product's z tells which side the target is on. With _velocity
            // (0, 1) and the target straight to the right, z is 1 and _sideRotate is -1, so
            // _rotate decreases and the body turns clockwise toward the target.
            _sideRotate = -Mathf.Sign(Vector3.Cross(target - _rigidbody.position, _velocity).z);
        }
        else
        {
            Rigidbody2D _rigit = _tails[_tails.Count - 1];
            // Force points from the focus to the last link and is scaled by the link count. The
            // multiplier falls with the index: for 3 links, link 0 gets 4 times, link 1 three
            // times and link 2 twice.
            Vector2 _force = (_rigit.position - _focus.position.To2()).normalized * 5000 * Time.deltaTime * _tails.Count;
            float _multiplier = _tails.Count - _nDelay + 1;
            _tails[_nDelay].AddForce(_force * _multiplier);
        }

        // Turning and movement run every frame, using _sideRotate and _velocity from the last
        // steering slot.
        _rotateVelocity = Mathf.Clamp(_rotateVelocity + _sideRotate * SPEED_ROTATE * Time.deltaTime, -15, 15);
        _rotate += _rotateVelocity * Time.deltaTime;
        _rigidbody.rotation = Quaternion.Euler(new Vector3(0, 0, _rotate));
        _rigidbody.position += _velocity * SPEED * Time.deltaTime;
    }

    /// <summary>
    /// Picks the largest empty zone, taking the first on a tie because the compare is strict, and
    /// returns the global position of the average of its cells. For example, cells (2, 4) and (4,
    /// 6) average to (3, 5). With no empty zones it returns Vector3.zero.
    /// </summary>
    Vector3 _GetTarget()
    {
        List<List<IntVector2>> _zoneList = Ref.gridLevel.GetEmptyZones();
        if (_zoneList.Count > 0)
        {
            int _max = -1;
            List<IntVector2> _maxZone = null;
            foreach (List<IntVector2> _zone in _zoneList)
            {
                if (_zone.Count > _max)
                {
                    _max = _zone.Count;
                    _maxZone = _zone;
                }
            }

            IntVector2 _local = IntVector2.zero;
            foreach (IntVector2 _pixel in _maxZone)
            {
                _local += _pixel;
            }
            return Ref.gridLevel.GetGlobalByLocal(_local / _maxZone.Count);
        }
        return Vector3.zero;
    }

    float _quarterBanner;
    /// <summary>
    /// Maps any angle into [0, 360): -30 becomes 330 and 400 becomes 40.
    /// </summary>
    float _NormAngle(float angle)
    {
        angle = angle % 360;
        if (angle < 0) angle += 360;
        return angle;
    }

    float _sideHeadRotate;
    /// <summary>
    /// The banner takes the in-play data, and the tail spells out the app name word by word.
    /// </summary>
    public void ApplyInPlay(ChartboostSDK.CBInPlay inPlay)
    {
        _banner.ApplyInPlay(inPlay);
        _CreateTail(inPlay.appName);
    }

    /// <summary>
    /// Works like ApplyInPlay, but the icon texture and the tail text are supplied directly.
    /// </summary>
    public void TestCreate(Texture2D tex, string text)
    {
        _banner.icon = tex;
        _CreateTail(text);
    }

    private void _AnimateFlys()
    {
        for (int i = 0; i < _flys.Length; i++)
        {
            // Indices 0 to 2 get sign -1 and indices 3 and up get +1, so the flies split into two
            // groups that swing in opposite directions.
            float _sign = Mathf.Sign(i - 2.5f);
            _flys[i].localRotation = Quaternion.Euler(new Vector3(0, 0, _sign * 5));
            // The tween is relative: each fly swings a further 30 degrees from its start of 5
            // degrees, in either direction, and back, after a random delay of up to one second.
            HOTween.To(_flys[i], 2, new TweenParms().Prop("localRotation", new Vector3(0, 0, _sign * 30), true).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).Delay(Random.value));
        }
    }

    private void _MoveEye()
    {
        // The eye's x offset is up to 12 on the side the head last turned toward, and its y is
        // between 16 and 20. The method reschedules itself every 3 to 4 seconds.
        HOTween.To(_eye, 1, new TweenParms().Prop("localPosition", new Vector3(_sideHeadRotate * Random.Range(12f, 0f), 20 + Random.Range(-4f, 0f), 0)).Ease(EaseType.EaseInOutSine).Delay(Random.value));
        Invoke("_MoveEye", Random.value + 3);
    }

    private void _MoveHead()
    {
        // Picks a head angle in [-45, 45] and stores its sign for _MoveEye; the method repeats
        // every 7 to 8 seconds.
        float _randAngle = Random.Range(-45f, 45f);
        _sideHeadRotate = Mathf.Sign(_randAngle);
        HOTween.To(_head, 1, new TweenParms().Prop("localRotation", new Vector3(0, 0, _randAngle)).Ease(EaseType.EaseInOutSine).Delay(Random.value));
        Invoke("_MoveHead", Random.value + 7);
    }

    protected void OnDestroy()
    {
        if (Ref.level != null)
        {
            Ref.level.event_CutZone -= _level_event_CutZone;
        }
    }
}

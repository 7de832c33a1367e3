/*
 * Background beam sprite that swings around the z axis through a chain of HOTween rotation tweens.
 * Awake sizes it from the level camera view, picks a random speed and starting angle, and starts
 * the chain. It then tints the sprite through SetLevel, which reads Ref.menu.
 */
using UnityEngine;
using Holoville.HOTween;

public class PixelScale2 : MonoBehaviour
{
    public float speed = 1;
    private float _range = 100;

    private Transform _transform;
    private float _speed;

    private int _spectorDelta;

    private Quaternion _start;
    private Quaternion _center;
    private Quaternion _end;

    void Awake()
    {
        _transform = transform;
        _spectorDelta = Random.Range(3, 10) * (Random.value > 0.5f ? -1 : 1);

        // Random tween speed between 0.04 and 0.13; because the tweens are SpeedBased, this is a
        // rate rather than a duration.
        _speed = Random.value * 0.09f + 0.04f;

        var sprite = GetComponent<tk2dBaseSprite>();
        Vector3 size = sprite.GetBounds().size;
        var min = Mathf.Min(Ref.levelCamera.view.width, Ref.levelCamera.view.height);
        var max = Mathf.Max(Ref.levelCamera.view.width, Ref.levelCamera.view.height);
        // Width becomes half the shorter view side and height becomes the view's diagonal, the
        // magnitude of the shorter and longer sides; z scale is zero.
        sprite.scale = new Vector3(
            min / size.x / 2,
            new Vector2(min, max).magnitude / size.y,
            0);

        // _range is used as degrees, so the key rotations are +100, 0 and -100 about z.
        _start = Quaternion.Euler(new Vector3(0, 0, _range));
        _center = Quaternion.Euler(new Vector3(0, 0, 0));
        _end = Quaternion.Euler(new Vector3(0, 0, -_range));

        // Starts at a random angle on one side and tweens on from there. Each completion jumps to
        // the next key rotation and tweens onward, cycling start→center→end.
        if (Random.value > 0.5f)
        {
            _transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(0, _range)));
            // Passing null skips the snap inside the handler, so the first tween starts from the
            // random angle.
            _CompleteAnim1(null);
        }
        else
        {
            _transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-_range, 0)));
            _CompleteAnim0(null);
        }

        SetLevel(1);
    }

    void _CompleteAnim0(TweenEvent data)
    {
        // data is null only for the call from Awake; after a finished tween, this pins the
        // rotation to _center, the key just reached.
        if (data != null)
            _transform.localRotation = _center;
        HOTween.To(
            _transform,
            _speed,
            new TweenParms()
            .Prop("localRotation", _end)
            .SpeedBased()
            .AutoKill(true)
                .OnComplete(_CompleteAnim1));
    }

    void _CompleteAnim1(TweenEvent data)
    {
        // After the tween to _end finishes, this sets _start, so the rotation jumps from -100 to
        // +100 degrees and then sweeps back toward center.
        if (data != null)
            _transform.localRotation = _start;
        HOTween.To(
            _transform,
            _speed,
            new TweenParms()
                .Prop("localRotation", _center)
                .SpeedBased()
                .AutoKill(true)
                .OnComplete(_CompleteAnim0));
    }

    public void SetLevel(int level)
    {
        GetComponent<tk2dBaseSprite>().color = Ref.menu.GetSpectorColor(level + _spectorDelta).SetA(0.5f);
    }
}

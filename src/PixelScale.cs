/*
 * Background sprite that, on wake, picks a random size, sorting depth, tint, drift velocity,
 * position and rotation inside the level camera view. When isMove is set, it drifts each frame and
 * wraps around the view edges. SetLevel retints it from the menu's color table.
 */
using UnityEngine;

public class PixelScale : MonoBehaviour
{
    public float velocityMin = 10;
    public float velocityMax = 40;

    public bool isMove = true;

    private Vector3 _velocity;
    private Transform _transform;
    private Vector2 _size;
    private int _spectorDelta;

    void Awake()
    {
        _transform = transform;

        var sprite = GetComponent<tk2dBaseSprite>();

        // These are the scale factors that make the sprite as wide as the shorter or the longer
        // view side; k is picked between them.
        float kMin = Mathf.Min(Ref.levelCamera.view.width, Ref.levelCamera.view.height) / sprite.GetBounds().size.x;
        float kMax = Mathf.Max(Ref.levelCamera.view.width, Ref.levelCamera.view.height) / sprite.GetBounds().size.x;
        float k = Random.Range(kMin, kMax);
        sprite.scale = Vector3.one * k;
        // x is 0 for the smallest scale and 1 for the largest. Moving sprites therefore get
        // sorting orders from -20 down to -90, with larger ones further back; static ones always
        // get -90.
        float x = Mathf.InverseLerp(kMin, kMax, sprite.scale.x);

        if (isMove)
            sprite.SortingOrder = -Mathf.RoundToInt(x * 70) - 20;
        else
            sprite.SortingOrder = -90;

        _spectorDelta = Random.Range(3, 10) * (Random.value > 0.5f ? -1 : 1);
        // If both Ref.level and Ref.menu exist, the menu color wins because it is assigned second.
        // Alpha is then set to 0.2 in either case.
        if (Ref.level != null)
            sprite.color = Ref.app.GetSpectorColor(Labels.GetLevelInLocation(Ref.level.currentLevel + _spectorDelta));
        if (Ref.menu != null)
            sprite.color = Ref.menu.GetSpectorColor(Labels.GetLevelInLocation(_spectorDelta));
        sprite.color = sprite.color.SetA(0.2f);

        // Each axis gets a speed between velocityMin and velocityMax with its own random sign.
        _velocity = new Vector3(
            Random.Range(velocityMin, velocityMax) * (Random.value > 0.5f ? -1 : 1),
            Random.Range(velocityMin, velocityMax) * (Random.value > 0.5f ? -1 : 1),
            0
            );

        // This is the margin the sprite must pass beyond a view edge before Update wraps it.
        _size = sprite.GetBounds().size * 1.42f / 2f;

        _transform.position = new Vector3(
            Random.Range(view.x, view.x + view.width),
            Random.Range(view.y, view.y + view.height),
            0);

        _transform.localRotation = Quaternion.Euler(0, 0, Random.value * 360);
    }

    void Update()
    {
        if (isMove)
        {
            _transform.position += _velocity * Time.deltaTime;

            Vector3 local = _transform.position - new Vector3(view.x, view.y, 0);
    
            // Wraps by the view size plus twice the margin. Example: with width 100 and margin 10,
            // local x -11 jumps to local 109, just inside the right limit of 110, so it does not
            // wrap straight back.
            if (local.x < -_size.x)
                _transform.position = _transform.position.SetX(_transform.position.x + view.width + _size.x + _size.x);
            if (local.x > view.width + _size.x)
                _transform.position = _transform.position.SetX(_transform.position.x - view.width - _size.x - _size.x);
    
            if (local.y < -_size.y)
                _transform.position = _transform.position.SetY(_transform.position.y + view.height + _size.y + _size.y);
            if (local.y > view.height + _size.y)
                _transform.position = _transform.position.SetY(_transform.position.y - view.height - _size.y - _size.y);
        }
    }

    public Rect view
    {
        get
        {
            return Ref.levelCamera.view;
        }
    }

    public void SetLevel(int level)
    {
        // Uses level plus this sprite's random offset with alpha 0.5, unlike the 0.2 set in Awake.
        GetComponent<tk2dBaseSprite>().color = Ref.menu.GetSpectorColor(level + _spectorDelta).SetA(0.5f);
    }
}

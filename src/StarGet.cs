/*
 * Animates a star icon that flies in a straight line from where it spawned to a target transform.
 * It follows the target if the target moves, and the flight lasts the initial distance divided by
 * 500 seconds. InitTarget starts a scale pop and a rocking loop, and can emit three expanding,
 * fading rings tinted by star type. On arrival the icon shrinks and destroys itself. The type
 * setter must run first, because it picks the active child whose sprite the rest of the code
 * animates.
 */
using Holoville.HOTween;
using UnityEngine;

//<summary>Звезда летит счета</summary>
public class StarGet : MonoBehaviourExtension
{
    private Transform _target;
    private Vector3 _startPosition;
    private Vector3 _endPosition;
    private float _timeValue;
    private float _time;
    public GameObject back;

    private tk2dBaseSprite _sprite;
    private Star.StarType _type;

    public void InitTarget(Transform target, bool isAnimBack)
    {
        _target = target;
        _startPosition = transform.position;

        _sprite.transform.localScale = Vector3.one*0.1f;

        // The icon scales from 0.1 to 2 over 0.5 s, then back to 1 over the next 0.5 s via the
        // delayed tween.
        HOTween.To(_sprite.transform, 0.5f, new TweenParms().AutoKill().Prop("localScale", Vector3.one*2));
        HOTween.To(_sprite.transform, 0.5f, new TweenParms().Delay(0.5f).AutoKill().Prop("localScale", Vector3.one));

        _sprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -20));
        HOTween.To(_sprite.transform, 0.6f, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, 20))).AutoKill().Loops(-1, LoopType.Yoyo));

        // Example: a target 250 units away gives a 0.5 s flight.
        _time = (target.position - _sprite.transform.position).magnitude/500;
        _timeValue = 0;

        if (isAnimBack)
        {
            Color color = Color.white;
            switch (_type)
            {
                case Star.StarType.MOVE:
                    color = new Color(1, 0.39f, 0, 1);
                    break;
                case Star.StarType.STAND:
                    color = new Color(0, 0.25f, 1, 1);
                    break;
            }

            // Starts three rings at delays of 0, 0.3 and 0.6 s. Each one grows from 0.1 to 3 while
            // fading over 1.5 s and is destroyed by its own completion callback.
            for (int i = 0; i < 3; i++)
            {
                GameObject back = Instantiate(this.back, _sprite.transform.position, Quaternion.identity) as GameObject;
                back.transform.localScale = Vector3.one*0.1f;
                HOTween.To(back.transform, 1.5f,
                                   new TweenParms().Prop("localScale", Vector3.one*3).Delay(i*0.3f).AutoKill().
                                                    Ease(EaseType.EaseInOutSine));

                tk2dBaseSprite sprite = back.GetComponent<tk2dBaseSprite>();
                sprite.color = color;
                HOTween.To(sprite, 1.5f,
                                   new TweenParms().Prop("color", sprite.color.SetA(0)).Delay(i*0.3f).AutoKill().
                                                    OnComplete(_Complete_Back_Event, back).Ease(EaseType.EaseInOutSine));
            }

        }
    }

    private void _Complete_Back_Event(TweenEvent tween)
    {
        Destroy(tween.parms[0] as GameObject);
    }

    private void _Complete_Event()
    {
        // The looping rotation is killed first, so only the final shrink tween is left before
        // _Die.
        HOTween.Kill(_sprite.transform);
        HOTween.To(_sprite.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.one * 0.1f).AutoKill().OnComplete(_Die));
    }

    private void _Die()
    {
        Destroy(gameObject);
    }

    public Star.StarType type
    {
        get { return _type; }
        set
        {
            _type = value;
            // Hides every child so that only the matching variant is shown. Its sprite becomes
            // _sprite.
            for (var i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            GameObject typeChild = null;
            switch (value)
            {
                case Star.StarType.MOVE:
                    typeChild = transform.FindChild("Move").gameObject;
                    break;
                case Star.StarType.STAND:
                    typeChild = transform.FindChild("Stand").gameObject;
                    break;
            }

            typeChild.SetActive(true);
            _sprite = typeChild.GetComponent<tk2dBaseSprite>();
        }
    }

    private void OnUpdate()
    {
        if (_target != null)
        {
            _endPosition = _target.position;
        }

        // Lerp clamps at 1, so the final frame lands exactly on the target. After that, _timeValue
        // >= _time keeps the else branch, which means _Complete_Event fires once.
        if (_timeValue < _time)
        {
            _timeValue += Time.deltaTime;

            float offset = _timeValue/_time;
            transform.position = Vector3.Lerp(_startPosition, _endPosition, offset);

            if (offset >= 1)
                _Complete_Event();
        }
        else
        {
            transform.position = _endPosition;
        }
    }
}

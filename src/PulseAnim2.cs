/*
 * Pulses a sprite's scale forever out to `scale` on x and y and back, with a sine ease and a
 * random start delay of up to one second, independent of the time scale.
 */
using UnityEngine;
using Holoville.HOTween;

public class PulseAnim2 : MonoBehaviour
{
    private tk2dBaseSprite _sprite;
    public float scale = 1.3f;

    void Awake()
    {
        _sprite = GetComponent<tk2dBaseSprite>();
    }

    void Start()
    {
        HOTween.To(_sprite, 1f,
            new TweenParms()
                .Prop("scale", new Vector3(scale, scale, 1))
                .Loops(-1, LoopType.Yoyo)
                .AutoKill(true)
                .Ease(EaseType.EaseInOutSine)
                .Delay(Random.value)
                .UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }
}

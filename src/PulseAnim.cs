/*
 * Makes a sprite pulse forever: it turns 42% opaque white, and after a random delay its scale
 * tweens to 0.2 and back.
 */
using UnityEngine;
using Holoville.HOTween;

public class PulseAnim : MonoBehaviour
{
    private tk2dBaseSprite _sprite;

    void Awake()
    {
        _sprite = GetComponent<tk2dBaseSprite>();
    }

    void Start()
    {
        // Kills any earlier tweens on the sprite first. The pulse ignores the time scale.
        HOTween.Kill(_sprite);
        _sprite.color = Color.white.SetA(0.42f);
        HOTween.To(_sprite, 1f,
            new TweenParms()
                .Prop("scale", new Vector3(0.2f, 0.2f, 0.2f))
                .Loops(-1, LoopType.Yoyo)
                .AutoKill(true)
                .Ease(EaseType.EaseOutCirc)
                .Delay(Random.value)
                .UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }
}

/*
 * Makes a sprite blink endlessly on unscaled time: it starts transparent, fades to half alpha,
 * then fades back out, and each fade's completion callback starts the other.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SpriteBlinkBlink : MonoBehaviour {
    tk2dSprite _sprite;

    // Use this for initialization
    void Awake() {
        _sprite = GetComponent<tk2dSprite>();
        // Starting at alpha 0 keeps the sprite hidden until the first fade-in runs after its
        // delay.
        _sprite.color = Color.white.SetA(0f);
    }

    void Start() {
        if (gameObject.activeSelf) _CompleteAnim0();
    }

    public void Stop() {
        HOTween.Kill(_sprite);
    }

    void _CompleteAnim0() {
        // 완료
        float dt = (Random.value + 1f) * 0.3f;
        HOTween.To(_sprite, dt,
                new TweenParms()
                .OnComplete(_CompleteAnim1)
                .UpdateType(UpdateType.TimeScaleIndependentUpdate)
                .Delay(0.7f)
                .AutoKill(true)
                .Prop("color", Color.white.SetA(0.5f)));
    }

    void _CompleteAnim1() {
        // 완료
        float dt = (Random.value + 1f) * 0.8f;
        HOTween.To(_sprite, dt,
                new TweenParms()
                .OnComplete(_CompleteAnim0)
                .UpdateType(UpdateType.TimeScaleIndependentUpdate)
                .AutoKill(true)
                .Prop("color", Color.white.SetA(0f)));
    }
}

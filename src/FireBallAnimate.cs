/*
 * Animates every child named "Fire" as a rising, flickering flame. Each one moves from y -32 to 32
 * over one second and restarts, while its alpha fades in and out. The start of each flame is
 * offset by its index.
 */
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class FireBallAnimate : MonoBehaviour
{
  private Transform[] _transform;

  private tk2dSprite[] _sprite;

  private void Awake()
  {
    float time = 1f;
    this._transform = base.transform.GetChilds().Where(x => x.name == "Fire").ToArray<Transform>();
    // Sprites match _transform index for index, which the loop depends on.
    this._sprite = Enumerable.Select<Transform, tk2dSprite>(this._transform, x => x.GetComponent<tk2dSprite>()).ToArray<tk2dSprite>();

    for (int i = 0; i < this._transform.Length; i++)
    {
      this._transform[i].localPosition = new Vector3(0f, -32f, 0f);
      // Delay is 0.33 * i, so the third flame (i = 2) starts 0.66 seconds after the first.
      HOTween.To(this._transform[i], time, new TweenParms().Prop("localPosition", new Vector3(0f, 32f, 0f), false).Loops(-2, LoopType.Restart).Ease(EaseType.EaseInOutSine).Delay(0.33f * i).AutoKill(true));
      this._sprite[i].color = Color.white.SetA(0f);
      // Half the move time per direction with Yoyo: 0.5 s fading in, then 0.5 s fading out.
      HOTween.To(this._sprite[i], time / 2f, new TweenParms().Prop("color", Color.white, false).Loops(-2, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).Delay(0.33f * i).AutoKill(true));
    }
  }
}

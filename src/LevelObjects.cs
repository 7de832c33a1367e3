/*
 * Shows or hides this GameObject, and over four seconds shrinks the "MainSurface" object to a
 * fifth of unit scale while spinning it.
 */
using UnityEngine;

public class LevelObjects : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show() 
    {
        gameObject.SetActive(true);
    }

    public void AnimateFadeOut() 
    {
        float _time = 4; // անիմացիոն տեւողության մասին տեղեկատվությունը (վայրկյաններ): 
        Transform _trM = RefGameObject.GetRef("MainSurface").transform;
        
        Holoville.HOTween.HOTween.To(_trM,_time,new Holoville.HOTween.TweenParms().Prop("localScale",Vector3.one * 0.2f).AutoKill(true).Ease(Holoville.HOTween.EaseType.EaseInOutSine));
        // The true flag makes the rotation relative, so it adds two full turns to the current
        // angle; the same duration and easing make both tweens end together.
        Holoville.HOTween.HOTween.To(_trM,_time,new Holoville.HOTween.TweenParms().Prop("localRotation",new Vector3(0,0,-720),true).AutoKill(true).Ease(Holoville.HOTween.EaseType.EaseInOutSine));
    }
}

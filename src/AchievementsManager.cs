/*
 * Keeps achievement progress as integer counters in Ref.storage and shows a sliding on-screen
 * notice when an achievement becomes complete. IncrementAchievement and ResetAchievement both go
 * through SetAchievement. SetAchievement writes only while the achievement is incomplete, then
 * checks completion again and calls _CompliteThis on the transition. _CompliteThis stacks a new
 * notice above those still shown, slides it in, and hands it to _StartHide, which slides it out,
 * destroys it and drops it from _visualAchievements. The object survives scene loads, so notices
 * and their list persist between scenes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;

public class AchievementsManager : MonoBehaviourExtension
{
    public enum AchievementType 
    {
        LEVEL_WIN_WITHOUT_FAIL = 1,
        ALL_STAR_COLLECT = 2,
        FIND_SECRET = 3,
        COMPLETE_ALL_LEVEL = 4,
        CUT_ALL_PIXELS = 5,
        RELOAD_LEVEL_WITHOUT_CUT_PIXELS = 6,
        LEVEL_NOT_USE_BONUS = 7,
        BUY_ITEM = 8,
    }


    public GameObject visualPrefab;
    /// <summary>
    /// Height of one notice slot: a notice starts at -SIZE_Y and is raised by SIZE_Y for each
    /// notice already shown.
    /// </summary>
    private float SIZE_Y = 226f;
    private float TIME_SHOW_ACHIEVEMENT = 10f;
    /// <summary>
    /// Notices currently on screen. Its count sets both the stacking offset and the sorting boost
    /// of the next notice.
    /// </summary>
    private List<GameObject> _visualAchievements = new List<GameObject>();


    private void Awake() 
    {
        GameObject.DontDestroyOnLoad(gameObject);
    }


    public void DebugResetAll()
    {
        // Writes 0 straight to storage and skips SetAchievement, so completed achievements are
        // cleared too and no notice is shown.
        Array types = Enum.GetValues(typeof(AchievementType));
        foreach (object value in types)
            Ref.storage.SetCryptoInt(_GetAdress((AchievementType)value), 0);
    }


    public void IncrementAchievement(AchievementType type, int number = 1)
    {
        SetAchievement(type, GetAchievement(type) + number);
    }


    public void SetAchievement(AchievementType type, int state)
    {
        // Once complete, an achievement ignores further writes. This includes ResetAchievement,
        // and it means the notice fires only once.
        if (IsCompleteAchievement(type) == false)
        {
            Ref.storage.SetCryptoInt(_GetAdress(type), state);

            if (IsCompleteAchievement(type))
                _CompliteThis(type);
        }
    }


    public int GetAchievement(AchievementType type)
    {
        return Ref.storage.GetCryptoInt(_GetAdress(type), 0);
    }


    public void ResetAchievement(AchievementType type)
    {
        SetAchievement(type, 0);
    }


    public bool IsCompleteAchievement(AchievementType type)
    {
        // Uses a threshold just under 1 so ratios that land a hair below 1.0 still count. For
        // example, LEVEL_WIN_WITHOUT_FAIL at 20 gives 20/20.0 = 1.0 and is complete, while 19
        // gives 0.95.
        return StateCompleteAchievement(type) >= 0.999999;
    }


    public double StateCompleteAchievement(AchievementType type)
    {
        // The state is held as a double, so each ratio below is a floating-point division even
        // when the divisor is an int.
        double state = GetAchievement(type); 

        switch (type)
        {
            case AchievementType.ALL_STAR_COLLECT: return state / Labels.starPerGame;
            case AchievementType.COMPLETE_ALL_LEVEL: return state / Labels.levelMax;
            // These are flag achievements: any positive count completes them at once.
            case AchievementType.CUT_ALL_PIXELS: return state > 0 ? 1 : 0;
            case AchievementType.FIND_SECRET: return state > 0 ? 1 : 0;
            case AchievementType.BUY_ITEM: return state > 0 ? 1 : 0;
            case AchievementType.LEVEL_NOT_USE_BONUS: return state / 30.0;
            case AchievementType.LEVEL_WIN_WITHOUT_FAIL: return state / 20.0;  
            case AchievementType.RELOAD_LEVEL_WITHOUT_CUT_PIXELS: return state / 10.0;  
            // Reached only by values outside the declared members, which never complete.
            default: return 0.0;
        }
    }


    private void _CompliteThis(AchievementType type)
    {
        GameObject notice = Instantiate(visualPrefab) as GameObject;
        notice.transform.parent = transform;
        notice.transform.localPosition = Vector3.zero;

        // Each earlier notice adds 10 to every sprite's and text's sorting order. The second
        // notice gets +10 and the third +20, so newer notices draw on top.
        if (_visualAchievements.Count > 0) {
            TextMesh[] texts = notice.GetComponentsInChildren<TextMesh>();
            tk2dSprite[] sprites = notice.GetComponentsInChildren<tk2dSprite>();

            foreach (tk2dSprite j in sprites)
                j.SortingOrder += _visualAchievements.Count * 10;
            foreach (TextMesh j in texts)
                j.renderer.sortingOrder += _visualAchievements.Count * 10;
        }

        Transform container = notice.transform.FindChild("Container");
        // Slides from -SIZE_Y to SIZE_Y times the shown count: the first notice ends at 0, the
        // second at 226 and the third at 452. Time-scale-independent updates keep it moving while
        // the game is paused.
        container.localPosition = new Vector3(0, -SIZE_Y);

        HOTween.To(container, 1f, new TweenParms()
            .Prop("localPosition", new Vector3(0f, SIZE_Y * _visualAchievements.Count))
            .UpdateType(UpdateType.TimeScaleIndependentUpdate)
            .Ease(EaseType.EaseOutSine)
            .AutoKill(true));

        TextMesh[] textsContainer = container.FindChild("Text").GetComponentsInChildren<TextMesh>();
        // The display name is looked up from the first Labels.achievements entry with this type
        // and forced into every text under Container/Text.
        string nameAchievement = Labels.achievements.FirstOrDefault(p => p.type == type).name;
        foreach (TextMesh j in textsContainer)
            j.GetComponent<TextMeshLocalization>().Force(nameAchievement);

        // The notice is added to the list only after the offsets are computed, so Count above
        // equals the number of earlier notices.
        Invoke(_StartHide, notice, TIME_SHOW_ACHIEVEMENT, false);
        _visualAchievements.Add(notice);
    }


    void _StartHide(object data)
    {
        GameObject go = data as GameObject;
        // A notice already taken from the list is ignored, so each notice is hidden at most once.
        if (_visualAchievements.Contains(go))
        {
            Transform container = go.transform.FindChild("Container");
            // Kills a slide-in that may still be running, so the two tweens do not fight over
            // localPosition.
            HOTween.Kill(container);
            HOTween.To(container, 1f, new TweenParms()
                    .Prop("localPosition", new Vector3(0, -SIZE_Y))
                    .UpdateType(UpdateType.TimeScaleIndependentUpdate)
                    .Ease(EaseType.EaseOutSine)
                    .OnComplete(p => { Destroy((p.parms[0] as GameObject)); }, go)
                    .AutoKill(true));

            // Later notices are stacked using the smaller count. Notices still shown keep their
            // current positions.
            _visualAchievements.Remove(go);
        }
    }


    private string _GetAdress(AchievementType type)
    {
        // The key uses the enum member's name, for example "Achievement:FIND_SECRET", so renaming
        // a member orphans its stored progress.
        return "Achievement:" + type;
    }

} // AchievementsManager

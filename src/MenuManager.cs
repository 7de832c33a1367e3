/*
 * Sets up the menu scene. On awake it keeps the screen on, restores normal time, clears the
 * first-start flag, preloads storage and makes sure at least level 1 counts as complete. On start
 * it plays menu music and reports the star total to achievements. It also exposes row 1 of the
 * spector texture as a colour palette, and it can break a sprite into pixel boxes built from
 * pixel8.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuManager : MonoBehaviourExtension
{
    public UnityEngine.Texture2D spector;
    public GameObject pixel8;

    void OnAwake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Time.timeScale = 1;

        if (Ref.storage.isFirstStart)
        {
            Ref.storage.isFirstStart = false;
        }
        Ref.storage.PreLoad();

        if (Ref.storage.levelComplete <= 0)
        {
            Ref.storage.levelComplete = 1;
        }
    }

    void OnStart()
    {
        Ref.music.PlayMenu();
        Ref.achi.SetAchievement(AchievementsManager.AchievementType.ALL_STAR_COLLECT, Ref.storage.GetStarTotal());
    }

    public int GetSpectorColorMax()
    {
        // The palette has one colour per texture column, so its size is the width.
        return spector.width;
    }

    public Color GetSpectorColor(int number)
    {
        return spector.GetPixel(number, 1);
    }

    public static List<tk2dSprite> DestroyPixel(tk2dBaseSprite sprite, int selectablePixel = 2, int scaleFactor = 1)
    {
        Color[,] _colors = Utils.SharpPixel(sprite, AppManager.PIXEL_UNIT_SIZE / scaleFactor);
        return Utils.CreateColorBox(Reference.Get<MenuManager>().pixel8, sprite.GetBounds().size, sprite.transform.position, sprite.transform.localRotation, _colors, AppManager.PIXEL_UNIT_SIZE, selectablePixel);
    }

    new void OnLevelWasLoaded()
    {
        AppManager.SetLockGui(false);
    }
}

/*
 * Turns a loading panel on and off, tinting its front sprite with a colour picked from the level's
 * place in its location. Visibility is read from the object's own active flag.
 */
using UnityEngine;

public class LoadingSubScreen : UISubScreen
{
    public override void Show()
    {
        // The menu supplies the colour when it exists, otherwise the app does, both keyed by the
        // current static level.
        Color colorSpector = Ref.menu != null ? Ref.menu.GetSpectorColor(Labels.GetLevelInLocation(LevelManager.staticCurrentLevel)) : Ref.app.GetSpectorColor(Labels.GetLevelInLocation(LevelManager.staticCurrentLevel));
        Show(colorSpector);
    }


    public void Show(int level)
    {
        Color colorSpector = Ref.menu != null ? Ref.menu.GetSpectorColor(Labels.GetLevelInLocation(level)) : Ref.app.GetSpectorColor(Labels.GetLevelInLocation(level));
        Show(colorSpector);
    }


    public void Show(Color colorSpector)
    {
        Get<tk2dSprite>("CenterPoint/LoadingFront").color = colorSpector;
        gameObject.SetActive(true);
    }


    public override void Hide()
    {
        gameObject.SetActive(false);
    }


    public override bool isShow { get { return gameObject.activeSelf; } }
}

/*
 * Reports landscape orientation from the screen size or from the level camera's view; equal sides
 * count as portrait.
 */
using UnityEngine;

public class PortailScreen : MonoBehaviourExtension
{
    public bool isLandscape
    {
        get
        {
            return Screen.width > Screen.height;
        }
    }

    public bool isLandscapeView
    {
        get
        {
            var view = Ref.levelCamera.view;

            return view.width > view.height;
        }
    }
}

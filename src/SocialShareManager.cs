/*
 * Passes the localized share text, given total as an argument, to AndroidTools.Share.
 */
using UnityEngine;

public class SocialShareManager : MonoBehaviour
{
    public static readonly string SHARE_TEXT = "sharedText";

    public static void ShareMedia(int total)
    {
        AndroidTools.Share(Localization.Get(SHARE_TEXT, total));
    }
}

/*
 * Wraps calls into a Java helper class on Android. Each method opens the class with
 * AndroidJavaClass, invokes one static method by name, and releases the Java reference through
 * using before it returns. No state is shared between calls, so they can be made in any order, and
 * each call looks the class up again.
 */
using UnityEngine;

public class AndroidTools
{
    /// <summary>
    /// Fully qualified Java class name that every method below opens; it must match the class on
    /// the Java side.
    /// </summary>
    private const string TOOLS_CLASS = "ru.zenmenix.Tools";

    public static string GetBundleIdentifier ()
    {
        string result = string.Empty;

        using (AndroidJavaClass tools = new AndroidJavaClass(TOOLS_CLASS))
        {
            // The starting string.Empty is replaced by whatever the Java method returns.
            result = tools.CallStatic<string>("getBundleIdentifier");
        }

        return result;
    }

    public static string GetBundleVersion ()
    {
        string result = string.Empty;

        using (AndroidJavaClass tools = new AndroidJavaClass(TOOLS_CLASS))
        {
            result = tools.CallStatic<string>("getBundleVersion");
        }

        return result;
    }

    public static string GetSystemVersion ()
    {
        string result = string.Empty;

        using (AndroidJavaClass tools = new AndroidJavaClass(TOOLS_CLASS))
        {
            result = tools.CallStatic<string>("getSystemVersion");
        }

        return result;
    }

    public static void Share (string text)
    {
        using (AndroidJavaClass tools = new AndroidJavaClass(TOOLS_CLASS))
        {
            // Hands the text to the Java share method; nothing is returned.
            tools.CallStatic("share", text);
        }
    }

    public static Vector2 GetScreenSize ()
    {
        Vector2 size = Vector2.zero;

        using (AndroidJavaClass tools = new AndroidJavaClass(TOOLS_CLASS))
        {
            // The returned Java object is a second reference, freed by its own using so that both
            // references are released.
            using (AndroidJavaObject screenSize = tools.CallStatic<AndroidJavaObject>("getScreenSize"))
            {
                // Java int fields are widened to float; for example, x = 1080 gives size.x =
                // 1080f.
                size.x = screenSize.Get<int>("x");
                size.y = screenSize.Get<int>("y");
            }
        }

        return size;
    }
}

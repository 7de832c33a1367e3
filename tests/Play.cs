using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the start program joins it: a boot on its own PlayerPrefs file, then the
/// player's typed commands.
/// </summary>
static class Play
{
    public static string prefs;

    /// <summary>
    /// Boots on a fresh PlayerPrefs file, or on the last one (a restart of the program), and runs
    /// the first second so the menu is up.
    /// </summary>
    public static void Boot(bool restart = false)
    {
        if (!restart || prefs == null)
        {
            prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        }
        Host.Boot(prefs);
        Host.Do("wait 1");
    }

    public static string Do(params string[] commands)
    {
        string output = "";
        foreach (string command in commands)
        {
            output += Host.Do(command);
        }
        return output;
    }

    public static string Screen()
    {
        return Host.Do("screen");
    }

    public static void NoErrors()
    {
        Assert.Empty(Engine.Errors);
        Assert.Equal(0, Engine.ExceptionCount);
    }
}

using System;

/// <summary>
/// The low 16 bits name the group of a track (exactly one per track); the bits from 16 up are
/// behaviour flags. GLOBAL is the master group that scales every other one.
/// </summary>
[Flags]
public enum AudioOption
{
    NONE = 0,
    MUSIC = 1,
    SFX = 1 << 1,
    GLOBAL = 1 << 15,

    LOOP = 1 << 16,
    FOLLOW = 1 << 17,
    FOLLOW_STOP = 1 << 18,
    ONLY_ONE = 1 << 19,
    OVERRIDE = 1 << 20,
    LIMIT = 1 << 21,
    PRIORITY = 1 << 22,
    REPLAY = 1 << 23,
    PREVENT_STOP = 1 << 24,
    IGNORE_NULL = 1 << 25,
}


public static class AudioOptionExtension
{
    public static bool Is(this AudioOption option, AudioOption flag)
    {
        return (option & flag) == flag;
    }


    /// <summary>
    /// True when at most one bit is set, so NONE also counts as single.
    /// </summary>
    public static bool IsSingle(this AudioOption option)
    {
        return ((int)option & ((int)option - 1)) == 0;
    }
}

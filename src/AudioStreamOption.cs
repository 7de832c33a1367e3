/*
 * Stream flags for playback, and Is, which tests that every bit of a flag is set.
 */
using System;

[Flags]
public enum AudioStreamOption
{
    NONE = 0,
    LOOP = 1,
}


public static class AudioStreamOptionExtension
{
    public static bool Is(this AudioStreamOption option, AudioStreamOption flag)
    {
        // A NONE flag always gives true.
        return (option & flag) == flag;
    }
}

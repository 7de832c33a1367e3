/*
 * Lets a stream add clips by name. Each name is resolved through AudioManager.GetAudioClip, then
 * passed to the base Add overloads.
 */
using UnityEngine;

public class TrackStreamAM : TrackStream
{
    public TrackStreamAM(AudioManager audioManager) : base(audioManager)
    {
    }


    public void Add(string nameClip, Transform followTarget, AudioOption option)
    {
        Add(_GetAC(nameClip), followTarget, option);
    }


    public void Add(string nameClip, AudioOption option)
    {
        Add(_GetAC(nameClip), option);
    }


    public void Add(string nameClip)
    {
        Add(_GetAC(nameClip));
    }


    protected AudioClip _GetAC(string nameClip)
    {
        // The cast holds because the only constructor takes an AudioManager.
        return ((AudioManager)_audioSystem).GetAudioClip(nameClip);
    }
    
}

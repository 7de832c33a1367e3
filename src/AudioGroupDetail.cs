using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Volume and on/off of one sound group. Changes act at once on the tracks of the group that are
/// already registered (all tracks for GLOBAL).
/// </summary>
[Serializable]
public class AudioGroupDetail
{
    public AudioOption option;
    [SerializeField] private float _volume;
    [SerializeField] private bool _active;
    [NonSerialized] private AudioSystem _system;


    public AudioGroupDetail(AudioSystem system, AudioOption option, float volume, bool active)
    {
        _system = system;
        this.option = option;
        _volume = volume;
        _active = active;
    }


    public float volume
    {
        get { return _volume; }
        set { _volume = value;
            foreach (Track track in _GetTracks())
                track.volume = _system.GetGlobal(track.option).volume;
        }
    }


    public bool active
    {
        get { return _active; }
        // Play applies the group state: off stops the playing tracks (pauses PREVENT_STOP ones),
        // on resumes the paused ones.
        set { _active = value;
            foreach (Track track in _GetTracks()) {
                if (value ? track.isPause : !track.isStop)
                    _system.Play(track);
            }
        }
    }


    /// <summary>
    /// A new detail, not registered with the system: volumes multiplied, active only if both are.
    /// </summary>
    public static AudioGroupDetail operator *(AudioGroupDetail a, AudioGroupDetail b)
    {
        return new AudioGroupDetail(a._system, a.option, a._volume * b._volume, a._active && b._active);
    }


    private Track[] _GetTracks()
    {
        return _system.GetTracks().Where(x => option == AudioOption.GLOBAL || (x.option & (AudioOption)((1<<16) - 1)) == option).ToArray();
    }
}

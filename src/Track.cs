/*
 * Holds a clip, an option, a follow target and the AudioSource an AudioSystem assigns. Play, Pause
 * and Stop route to that bound system. The setters push loop and clip into the source only when
 * one exists; the state flags come from the source and the pause flag. AudioSystem.Update uses
 * IsDestroyAndUpdate to decide when a track is finished.
 */
using UnityEngine;
using System;

public class Track
{
    private AudioClip _clip;
    private AudioSource _audioSource;
    private AudioOption _option;
    private Transform _transform;
    public Transform followTarget;
    private bool _isPause;
    private AudioSystem _audioSystem;

    public event Action<Track> complete;


    public Track(AudioSystem audioSystem, AudioSource audioSource, AudioOption option, Transform followTarget, AudioClip clip)
    {
        // The source is set first, so the option and clip setters that follow can reach it.
        this.audioSource = audioSource;
        this.option = option;
        this.followTarget = followTarget;

        _isPause = false;
        _audioSystem = audioSystem;
        this.clip = clip;
    }


    public void Play(AudioOption option)
    {
        _audioSystem.Play(this, option);
    }


    public void Play()
    {
        _audioSystem.Play(this);
    }


    public void Pause()
    {
        _audioSystem.Pause(this);
    }


    public void Stop()
    {
        _audioSystem.Stop(this);
    }


    public float volume
    {
        get { return this.audioSource.volume; }
        // Without a source, the value is dropped rather than stored.
        set { if (_audioSource != null)
                this.audioSource.volume = value;
        }
    }


    public AudioOption option
    {
        get { return _option; }
        // GLOBAL is never stored on a track. The group check runs after it is stripped.
        set { _option = value & ~AudioOption.GLOBAL;
            if (_GetGroupsOnly(_option).IsSingle() == false)
                throw new ArgumentException("Track must be only one group sound: " + _option);

            if (_audioSource != null)
                _audioSource.loop = value.Is(AudioOption.LOOP);
        }
    }


    public AudioClip clip
    {
        get { return _clip; }
        set { _clip = value; 
            if (_audioSource != null)
                _audioSource.clip = clip; 
        }
    }


    public AudioSource audioSource
    {
        get { return _audioSource; }
        set { _audioSource = value;
            if (_audioSource != null)
                _transform = _audioSource.transform;
        }
    }


    public Transform transform
    {
        get { return _transform; }
    }


    public bool isPause
    {
        get { return _isPause; }
        set { _isPause = value; }
    }


    public bool isStop
    {
        // A paused track is never stopped. With no source and no pause, the track counts as
        // stopped.
        get { return !(_isPause == true || _audioSource != null && _audioSource.isPlaying == true); }
    }


    public bool isPlay
    {
        get { return _audioSource != null && _audioSource.isPlaying == true; }
    }


    public bool isNull
    {
        get { return _clip == null; }
    }


    public AudioSystem GetBindAudioSystem()
    {
        return _audioSystem;
    }


    public virtual bool IsDestroyAndUpdate()
    {
        // The complete event fires on each call that finds the track stopped. AudioSystem removes
        // the track after the first such call.
        if (isStop == true)
        {
            if (complete != null)
                complete(this);

            return true;
        }
        else
            return false;
    }


    private AudioOption _GetGroupsOnly(AudioOption audioOption)
    {
        return audioOption & (AudioOption)((1<<16) - 1);
    }
} // Track

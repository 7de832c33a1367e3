/*
 * A playlist of Tracks bound to an AudioStreamSystem, with nTrack as the current index. Play, Stop
 * and Pause are delegated to that system. Setting nTrack stops the old track and starts the new
 * one only if the old was playing. Next advances, wraps around with LOOP, plays the new track and
 * raises completeTrack, then completeStream once the index runs past the end. globalOption is ORed
 * into the option of every track added from a clip.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrackStream
{
    private int _nTrack;
    private AudioOption _globalOption;
    private AudioStreamOption _option;
    private List<Track> _tracks = new List<Track>();
    protected AudioStreamSystem _audioSystem;

    public event Action<TrackStream> completeTrack;
    public event Action<TrackStream> completeStream;


    public TrackStream(AudioStreamSystem audioSystem)
    {
        _audioSystem = audioSystem;
    }


    public void Play()
    {
        _audioSystem.Play(this);
    }


    public void Stop()
    {
        _audioSystem.Stop(this);
    }


    public void Pause()
    {
        _audioSystem.Pause(this);
    }


    public void Add(AudioClip clip, Transform followTarget, AudioOption option)
    {
        // The stream's system is passed as the track's AudioSystem, and globalOption is merged in
        // at add time. Later changes to globalOption do not affect tracks already added.
        Add(new Track(_audioSystem, null, option | _globalOption, followTarget, clip));
    }


    public void Add(AudioClip clip, AudioOption option)
    {
        // The default follow target is the system's transform.
        Add(clip, _audioSystem.transform, option);
    }


    public void Add(AudioClip clip)
    {
        Add(clip, _audioSystem.transform, AudioOption.NONE);
    }


    public void Add(Track track)
    {
        _tracks.Add(track);
    }


    public void Remove(int index)
    {
        _tracks.RemoveAt(index);
    }


    public int Count
    {
        get { return _tracks.Count; }
    }


    public Track Get(int index)
    {
        return this[index];
    }


    public Track this[int index]
    {
        get { return _tracks[index]; }
    }


    public bool IsRange(int index)
    {
        return index >= 0 && index < _tracks.Count;
    }


    public bool isPlay
    {
        get { return IsRange(nTrack) && this[nTrack].isPlay; }
    }


    public bool isPause
    {
        get { return IsRange(nTrack) && this[nTrack].isPause; }
    }


    public bool isStop
    {
        // An out-of-range index, as in an empty stream, counts as stopped.
        get { return IsRange(nTrack) == false || this[nTrack].isStop; }
    }


    public bool isNext
    {
        // With LOOP there is always a next track.
        get { return _option.Is(AudioStreamOption.LOOP) || IsRange(nTrack + 1); }
    }
    

    public AudioStreamOption option
    {
        get { return _option; }
        set { _option = value; }
    }


    public AudioOption globalOption
    {
        get { return _globalOption; }
        set { _globalOption = value; }
    }


    public int nTrack
    {
        get { return _nTrack; }
        set { if (_nTrack != value) {
                if (IsRange(_nTrack)) {
                    // The new track starts before the old one stops, and only when the old one was
                    // playing.
                    if (this[_nTrack].isPlay == true && IsRange(value))
                        this[value].Play();
                    this[_nTrack].Stop();
                }
                _nTrack = value; }
        }
    }


    public Track selectTrack
    {
        get { return IsRange(nTrack) ? this[nTrack] : null; }
    }


    public void Next()
    {
        // For example, with Count 3 and nTrack 2, the index becomes 3 and track 2 is stopped. With
        // LOOP it wraps to 0 and track 0 plays. Without LOOP nothing plays and completeStream
        // fires, since 3 >= 3.
        nTrack++;
        if (_option.Is(AudioStreamOption.LOOP) && IsRange(nTrack) == false)
            nTrack = 0;
        
        if (IsRange(nTrack))
            this[nTrack].Play();
        if (completeTrack != null)
            completeTrack(this);
        if (completeStream != null && nTrack >= Count)
            completeStream(this);
    }


    public AudioStreamSystem GetBindAudioStreamSystem()
    {
        return _audioSystem;
    }
}

/*
 * Plays AudioClips through Track objects, each wrapping an AudioSource. In spawn mode the source
 * comes from a pool of inactive sound objects; otherwise it is created and destroyed per use. The
 * low 16 bits of an AudioOption are sound groups, and each track must have exactly one. The higher
 * bits are behaviour flags such as LIMIT, PRIORITY, ONLY_ONE, OVERRIDE, REPLAY, PREVENT_STOP,
 * FOLLOW and FOLLOW_STOP. Play registers the track, gives it a source, then lets _ApplyOption
 * choose play, stop, pause or ignore from the group's settings combined with GLOBAL. Each frame,
 * Update releases the sources of stopped tracks, removes those tracks and moves following tracks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class AudioSystem : MonoBehaviour
{
    [SerializeField][HideInInspector] private bool _isSpawnMode = true;
    [SerializeField][HideInInspector] private List<AudioGroupDetail> _groupDetail = new List<AudioGroupDetail>();
    [SerializeField] public int limitMax;
    [SerializeField] public GameObject customSoundObject;
    private bool _isAppActive = true;
    /// <summary>
    /// Every registered track, each instance at most once. A track stays here until it is found
    /// stopped in Update.
    /// </summary>
    private List<Track> _tracks = new List<Track>();
    private List<GameObject> _pool = new List<GameObject>();
    /// <summary>
    /// LIMIT tracks holding one of the limitMax slots. A slot is freed only through Stop.
    /// </summary>
    private List<Track> _limitTracks = new List<Track>();
    protected Transform _transform;
    protected Transform _transformContainer;

    
    public Track CreateTrack()
    {
        return _NewTrack(null, AudioOption.NONE, null, null);
    }


    public Track Play(AudioClip clip)
    {
        // The default target is this system's own transform, so ONLY_ONE checks group such sounds
        // together.
        return Play(clip, _transform, AudioOption.NONE);
    }


    public Track Play(AudioClip clip, AudioOption option)
    {
        return Play(clip, _transform, option);
    }


    public Track Play(AudioClip clip, Transform target, AudioOption option)
    {
        // With IGNORE_NULL a null clip gives a track that is only created, not registered or
        // played, so nothing sounds; a valid clip plays as usual.
        if (option.Is(AudioOption.IGNORE_NULL) && clip == null)
            return _NewTrack(null, option, target, null);
        if (clip == null)
            throw new ArgumentException("The clip is null");

        // Each call builds a new Track, so playing the same clip twice gives two independent
        // tracks.
        return Play(_NewTrack(null, option, target, clip));
    }


    public Track Play(Track track, AudioOption option)
    {
        // Goes through Track's option setter, which strips GLOBAL and throws if the group count is
        // not one.
        track.option = option;

        return Play(track);
    }


    public Track Play(Track track)
    {
        if (_GetGroupsOnly(track.option).IsSingle() == false)
            throw new ArgumentException("AudioOption must be only one group sound: " + track.option);


        // For an already registered instance this returns that instance, so replaying a track does
        // not duplicate it.
        track = _AddOrGetList(track);
        AudioGroupDetail grDetail = _GetGlobal(track.option);


        // A source is allocated only on the first play. Clip, loop and volume are applied after it
        // exists because Track's setters skip a null source. The volume is the group's detail
        // combined with GLOBAL.
        if (track.audioSource == null) {
            track.audioSource = _GetOrNewAudioSource(isSpawnMode);
            _SetTrackOption(track, track.option, track.clip, grDetail.volume);
            track.audioSource.Stop();
        }


        // IGNORE matches no case, so an already playing track is returned untouched.
        StartVariant startType = _ApplyOption(track, grDetail);
        switch (startType) 
        {
            case StartVariant.PLAY:
                _Play(track);
                break;

            case StartVariant.STOP:
                Stop(track);  
                break;

            case StartVariant.PAUSE:
                Pause(track);
                break;
        }


        return track;
    }


    public void Stop(Track track)
    {
        // Frees the track's LIMIT slot so another LIMIT sound can start.
        if (_limitTracks.Contains(track))
            _limitTracks.Remove(track);
        if (track.audioSource != null)
            track.audioSource.Stop();
        // Clearing the pause flag makes isStop true, so Update removes the track and releases its
        // source on the next frame.
        track.isPause = false;
    }


    public void Pause(Track track)
    {
        if (track.audioSource != null)
            track.audioSource.Pause();
        // Keeping isPause true keeps isStop false, so a paused track survives Update with its
        // source.
        track.isPause = true;
    }


    public bool IsPlay(Track track)
    {
        // Only registered tracks count; an unregistered track reports false.
        Track existingTrack = _GetExistsTrack(track);

        return existingTrack != null ? existingTrack.isPlay : false;
    }


    public int limitCount
    {
        get { return _limitTracks.Count; }
    }


    public int poolCapacity
    {
        get { return _pool.Count; }
    }


    public AudioGroupDetail this[AudioOption option]
    {
        // Returns the group's own setting, not combined with GLOBAL.
        get { return GetLocal(option); }
    }


    public List<Track> GetTracks()
    {
        // This is the live list, so changes made by the caller affect what Update processes.
        return _tracks;
    }


    public AudioGroupDetail GetLocal(AudioOption auidoOption)
    {
        // Behaviour bits are rejected here, while GetGlobal strips them first.
        if (_IsSingleGroupOnly(auidoOption) == false)
            throw new ArgumentException("AudioOption must be only one group sound: " + auidoOption);

        return _GetGroupDetail(auidoOption);
    }


    public AudioGroupDetail GetGlobal(AudioOption auidoOption)
    {
        AudioOption groups = _GetGroupsOnly(auidoOption);
        if (groups.IsSingle() == false)
            throw new ArgumentException("AudioOption must be only one group sound: " + auidoOption);

        return _GetGlobal(groups);
    }


    public virtual void StopAll()
    {
        // Tracks stay registered with no source. With isPause cleared, the next Update removes
        // them.
        foreach (Track track in _tracks) {
            Stop(track);
            _FreeOrDestroyAudioSource(track.audioSource, isSpawnMode);
            track.audioSource = null;
        }
    }




    public bool isSpawnMode
    {
        get { return _isSpawnMode; }
        set { if (_isSpawnMode != value) {
                    // Switching mode drops pool entries whose objects were destroyed, since
                    // destroyed Unity objects compare equal to null. Live pooled objects stay.
                    _pool = _pool.FindAll(x => x != null);
                    _isSpawnMode = value;
            } }
    }


    protected AudioGroupDetail _GetGlobal(AudioOption auidoOption)
    {
        // GLOBAL returns its own detail. Any other group is combined with GLOBAL's detail by
        // AudioGroupDetail's * operator.
        return _GetGroupsOnly(auidoOption) == AudioOption.GLOBAL ?
            _GetGroupDetail(AudioOption.GLOBAL) : _GetGroupDetail(_GetGroupsOnly(auidoOption)) * _GetGroupDetail(AudioOption.GLOBAL);
    }


    protected void _Play(Track track)
    {
        track.audioSource.Play();
        track.isPause = false;
    }


    protected enum StartVariant { PLAY, STOP, PAUSE, IGNORE };
    protected StartVariant _ApplyOption(Track track, AudioGroupDetail setting)
    {
        // An inactive group pauses PREVENT_STOP tracks, which keeps their position, and stops all
        // others.
        if (setting.active == false)
            return track.option.Is(AudioOption.PREVENT_STOP) ? StartVariant.PAUSE : StartVariant.STOP;
        // Without REPLAY, a track that is already playing is not restarted.
        if (track.option.Is(AudioOption.REPLAY) == false && track.isPlay == true)
            return StartVariant.IGNORE;
        

        // A stopped LIMIT track claims a slot while fewer than limitMax are taken. For example,
        // with limitMax 3 and three slots used, a fourth track is stopped. If that track has
        // PRIORITY, the first playing LIMIT track without PRIORITY is stopped instead (freeing its
        // slot through Stop), and the new track takes the slot.
        if (track.isStop && track.option.Is(AudioOption.LIMIT)) {
            if (_limitTracks.Count < limitMax) {
                _limitTracks.Add(track);
            }
            else {
                if (track.option.Is(AudioOption.PRIORITY)) { 
                    Track[] playingLimitTracks = _GetExistsPlayTracks(AudioOption.LIMIT, AudioOption.PRIORITY);
                    if (playingLimitTracks.Length > 0) {
                        playingLimitTracks[0].Stop();
                        _limitTracks.Add(track);
                    }
                    else
                        return StartVariant.STOP;
                }
                else
                    return StartVariant.STOP;
            }
        }


        if (track.option.Is(AudioOption.ONLY_ONE)) {
            // The list includes this track, which _AddOrGetList has already registered, so a
            // length above 1 means another ONLY_ONE track shares its target. A null target gives
            // an empty list and skips the check.
            Track[] tracks = _GetExistsTracks(track.followTarget, AudioOption.ONLY_ONE);
            if (tracks.Length > 1) {
                if (track.option.Is(AudioOption.OVERRIDE)){
                    // This also stops the new track itself, but returning PLAY makes the caller
                    // start it again with _Play.
                    foreach (Track trackOld in tracks) 
                        Stop(trackOld);
                }
                else
                    return StartVariant.STOP;
            }
        }

       
        return StartVariant.PLAY;
    }


    protected void _SetTrackOption(Track track, AudioOption option)
    {
        _SetTrackOption(track, option, track.clip, _GetGlobal(option).volume);
    }


    protected void _SetTrackOption(Track track, AudioOption option, AudioClip clip, float volume)
    {
        track.option = option;
        track.clip = clip;
        track.volume = volume;
    }


    protected Track _AddOrGetList(Track track) 
    {
        Track existingTrack = _GetExistsTrack(track);
        if (existingTrack != null)
            return existingTrack;

        _tracks.Add(track);

        return track;
    }


    protected Track _GetExistsTrack(Track track) 
    {
        if (track == null)
            return null;

        // Matching is by reference, because Track defines no equality of its own.
        return _tracks.SingleOrDefault(x => x == track);
    }


    protected Track[] _GetExistsTracks(Transform tr, AudioOption audioOption)
    {
        if (tr == null)
            return new Track[0];


        return _tracks.FindAll(x => x.followTarget == tr && x.option.Is(audioOption)).ToArray();
    }


    protected Track[] _GetExistsPlayTracks(AudioOption audioOption, AudioOption withoutAudioOption)
    {
        // Finds playing tracks that have the first flag but lack the second. This is how PRIORITY
        // finds a LIMIT track it may displace.
        return _tracks.FindAll(x => x.isPlay == true && x.option.Is(audioOption) && x.option.Is(withoutAudioOption) == false).ToArray();
    }


    protected void Awake() 
    {
        _transform = GetComponent<Transform>();
        // Every sound object is parented under this "Sounds" child.
        GameObject audioContainer = new GameObject("Sounds");
        _transformContainer = audioContainer.transform;
        _transformContainer.parent = _transform;
    }


    protected virtual void Update()
    {
        if (_isAppActive == true)
        {
            // After RemoveAt, i-- keeps the loop on the element that moved into the freed index.
            for (int i=0; i<_tracks.Count; i++)
            {
                Track track = _tracks[i];

                if (track.IsDestroyAndUpdate() == true)
                {
                    // The source is released and nulled before Stop, so Stop does not touch a
                    // source that is back in the pool.
                    _FreeOrDestroyAudioSource(track.audioSource, isSpawnMode);
                    _tracks.RemoveAt(i--);
                    track.audioSource = null;
                    Stop(track);
                }
                else
                    _UpdateTrack(_tracks[i]);
            }

            _RedrawInspectorGUI();
        }

    }


    protected virtual void OnApplicationPause(bool pause)
    {
        // While the app is paused, Update does nothing, so finished tracks are collected only
        // after it resumes.
        _isAppActive = !pause;
    }


    private void _UpdateTrack(Track track)
    {
        // FOLLOW copies the target's position each frame. A missing or inactive target stops
        // FOLLOW_STOP tracks instead.
        if (track.followTarget != null && track.followTarget.gameObject.activeSelf == true) {
            if (track.option.Is(AudioOption.FOLLOW) == true)
                track.transform.position = track.followTarget.position;
        }
        else {
            if (track.option.Is(AudioOption.FOLLOW_STOP) == true)
                track.Stop();
        }
    }


    protected Track _NewTrack(AudioSource audioSource, AudioOption option, Transform target, AudioClip clip)
    {
        return new Track(
            audioSystem : this,
            audioSource : audioSource, 
            option : option,
            followTarget : target,
            clip : clip
        );
    }


    private void _FreeOrDestroyAudioSource(AudioSource audioSource, bool isSpawn)
    {
        if (audioSource == null)
            return;

        // In spawn mode the object is deactivated and kept in _pool for reuse. OnDespawn is sent
        // only to custom sound objects. Otherwise the object is destroyed.
        if (isSpawn == true) {
            GameObject audioObject = audioSource.gameObject;
            audioObject.SetActive(false);

            if (customSoundObject != null)
                audioObject.SendMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);
        }
        else
            Destroy(audioSource.gameObject);
    }


    private AudioSource _GetOrNewAudioSource(bool isSpawn)
    {
        if (isSpawn == true) {
            // Reuses the first inactive pooled object; the pool grows only when none is free.
            GameObject soundObject = _pool.Find(x => x.activeSelf == false);
            if (soundObject == null) {
                soundObject = _NewAudioSource().gameObject;
                _pool.Add(soundObject);
            }
            soundObject.SetActive(true);
            return soundObject.GetComponent<AudioSource>();
        }
        else
            return _NewAudioSource();
    }


    private AudioSource _NewAudioSource()
    {
        if (customSoundObject == null)
            return  new GameObject("SoundObject") { transform = { parent = _transformContainer } }.AddComponent<AudioSource>();
            
        GameObject soundObject = Instantiate(customSoundObject) as GameObject;
        soundObject.transform.parent = _transformContainer;
        soundObject.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);

        return soundObject.GetComponent<AudioSource>();
    }


    private AudioGroupDetail _GetGroupDetail(AudioOption audioOption)
    {
        // Group settings are created on first request with volume 1 and active, then reused.
        AudioGroupDetail existingDetail = _groupDetail.SingleOrDefault(x => x.option == audioOption);
        if (existingDetail != null) 
            return existingDetail;

        AudioGroupDetail settingAudioGroup = new AudioGroupDetail(this, audioOption, 1f, true);
        _groupDetail.Add(settingAudioGroup);
        return settingAudioGroup;
    }



    protected bool _IsGroupsOnly(AudioOption audioOption)
    {
        // A value of 65536 or more has a behaviour bit set.
        return (int)audioOption < 1<<16;
    }


    protected AudioOption _GetGroupsOnly(AudioOption audioOption)
    {
        // Masks with 0xFFFF, keeping only the group bits.
        return audioOption & (AudioOption)((1<<16) - 1);
    }


    protected bool _IsSingleGroupOnly(AudioOption audioOption)
    {
        return _IsGroupsOnly(audioOption) && audioOption.IsSingle();
    }
    
    
    protected void _RedrawInspectorGUI()
    {
    }
    

}

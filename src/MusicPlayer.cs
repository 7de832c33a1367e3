/*
 * Keeps one background music track going for either the menu or the game. PlayMenu and PlayGame
 * only set the wanted-playback flags, stopping a track of the other kind. Update then starts a new
 * clip whenever playback is wanted, no track is running, and the music and global options are
 * active. Stop fades the music group to zero with HOTween and stops the track when the fade ends.
 * Ad-view events pause and resume the music through the same calls.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from numbered clip names in Sounds, such as Background0 and Background1.
    /// </summary>
    private AudioClip [] _soundsGameSpecial;
    private AudioClip [] _soundsGame;
    private AudioClip [] _soundsMenu;
    private AudioManager _audio;
    private Track _track;
    /// <summary>
    /// The fade started by the last Stop; it is killed before any new play request.
    /// </summary>
    private Tweener _musicTweener;
    /// <summary>
    /// Wanted playback, not actual playback; Update acts on it.
    /// </summary>
    private bool _isPlay;
    private bool _isGame;
    /// <summary>
    /// Set by OnApplicationPause; Update starts nothing while it is true.
    /// </summary>
    private bool _isPauseUnity = false;
    private AudioGroupDetail _groupMusic;

    /// <summary>
    /// Target volume for each new track and for the music group, which _CancelStopFade restores
    /// after a fade.
    /// </summary>
    public float volume = 1f;

    public void PlayMenu ()
    {
        _CancelStopFade();

        // Only a track of the other kind is stopped, so menu music already playing carries on,
        // while a stopped track is replaced by Update on the next frame.
        if (_track != null && _isGame)
        {
            _track.Stop();
        }

        _isPlay = true;
        _isGame = false;
    }

    public void PlayGame ()
    {
        _CancelStopFade();

        if (_track != null && !_isGame)
        {
            _track.Stop();
        }

        _isPlay = true;
        _isGame = true;
    }

    /// <summary>
    /// Cancels a fade from Stop so its completion callback cannot stop the music just requested,
    /// and restores the group volume that the fade lowered.
    /// </summary>
    private void _CancelStopFade ()
    {
        if (_musicTweener != null)
        {
            _musicTweener.Kill();
        }
        _groupMusic.volume = volume;
    }

    /// <summary>
    /// With a playing track, the group volume fades from its current value to 0 on unscaled time,
    /// so the fade also runs when Time.timeScale is 0. _isPlay stays true until the fade completes,
    /// so isPlay still reads true during the fade.
    /// </summary>
    public void Stop ()
     {
         if (_track != null && _track.isPlay)
         {
             _musicTweener = HOTween.To(_groupMusic, _groupMusic.volume, new TweenParms()
                                                                         .UpdateType(UpdateType.TimeScaleIndependentUpdate)
                                                                         .AutoKill(true)
                                                                         .OnComplete(() =>
                 {
                     _isPlay = false;
                     _track.Stop();
                 })
                                                                         .Prop("volume", 0f));
         }
         else
         {
             // No track is playing, so only the flag is cleared, which keeps Update from starting
             // one.
             _isPlay = false;
         }
     }

     void OnApplicationPause(bool isPause)
     {
         // During gameplay, Stop below runs on both pause and resume.
         _isPauseUnity= isPause;

         if(Labels.IsGame ())
         {
             Stop();
         }
     }

    private void OnLevelWasLoaded(int level)
    {
        if(_track != null)
        {
            // Reapplies the player volume to the current track after each scene load.
            _track.volume = volume;
        }
    }

    private void Awake ()
    {
        _audio = GetComponent<AudioManager>();
        _soundsGame = GetSounds("Background");
        _soundsMenu = GetSounds("BackgroundMenu");
        _soundsGameSpecial = GetSounds("BackgroundSpecial");
        _audio.Load();

        _groupMusic = Ref.audioManager[AudioOption.MUSIC];
        // The group starts at volume; Stop lowers it, and the next PlayMenu or PlayGame restores
        // it.
        _groupMusic.volume = volume;

        _audio.Save();
    }

    private void Start ()
    {
        if (Ref.mess != null)
        {
            Ref.mess.Listen(GameEvent.SET_STATE_ADS_VIEW, OnSetAdsState);
        }
    }

    private void OnSetAdsState (MessageEvent e)
    {
        // Ads and Tapjoy may be absent, so each is counted as showing only when it exists.
        var isView = Ref.ads != null && Ref.ads.isViewShowing;
        var isViewTapjoy = Ref.tapjoy != null && Ref.tapjoy.isViewShowing;

        // Music stops while either view is showing and, once neither is, restarts as game or menu
        // music depending on whether gameplay is active.
        if (isView || isViewTapjoy)
        {
            if (isPlay)
            {
                Stop();
            }
        }
        else if (!isPlay)
        {
            if (Labels.IsGame ())
            {
                PlayGame();
            }
            else
            {
                PlayMenu();
            }
        }
    }

    private AudioClip[] GetSounds(string name)
    {
        Sounds sounds = GetComponent<Sounds>();

        List<AudioClip> list = new List<AudioClip>();

        // Collects name0, name1 and so on in order, stopping at the first missing index and capped
        // at 100; for example, Background0 and Background1 present with Background2 missing gives
        // two clips.
        for (int i = 0; i < 100; i++)
        {
            AudioClip clip = sounds.Get(name + i);

            if (clip != null)
            {
                list.Add(clip);
            }
            else
            {
                break;
            }
        }

        return list.ToArray();
    }

    private void Update()
    {
        if (!_isPauseUnity)
        {
            if (_isPlay)
            {
                // A finished or paused track counts as needing a new clip, so the next one begins
                // on the following frame.
                if (_track == null || _track.isStop || _track.isPause)
                {
                    if (_audio[AudioOption.MUSIC].active && _audio[AudioOption.GLOBAL].active)
                    {
                        _track = _audio.Play(_GetMusic (), AudioOption.MUSIC | AudioOption.PREVENT_STOP);
                        _track.volume = volume;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each array this indexes must hold at least one clip.
    /// </summary>
    private AudioClip _GetMusic ()
    {
        if (_isGame)
        {
            var level = Labels.GetLevelDetail (LevelManager.staticCurrentLevel);

            if (level != null && level.isSpecialMusic)
                return _soundsGameSpecial [LevelManager.staticCurrentLevel % _soundsGameSpecial.Length];

            return _soundsGame [LevelManager.staticCurrentLevel % _soundsGame.Length];
        }

        // The int Random.Range excludes its upper bound, so any index from 0 to Length - 1 can be
        // picked.
        return _soundsMenu [Random.Range (0, _soundsMenu.Length)];
    }

    public bool isPlay
    {
        get { return _isPlay; }
    }
}

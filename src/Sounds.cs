/*
 * Plays clips from an Inspector list by name through the AudioManager on the same GameObject.
 * PlayMusic and PlaySfx route through Play with the matching option, then set the track volume.
 * Play returns null for an empty name or an unknown clip, and the volume step is then skipped.
 */
using System.Linq;
using UnityEngine;

public class Sounds : MonoBehaviour
{
    public AudioClip[] sounds;

    private AudioManager _audio;

    public AudioManager audioManager
    {
        get
        {
            // Fetched lazily and reused, so GetComponent runs again only while no AudioManager has
            // been found.
            if (_audio == null)
            {
                _audio = GetComponent<AudioManager>();
            }

            return _audio;
        }
    }

    public Track PlayMusic(string name, float volume = 1)
    {
        Track track = Play(name, AudioOption.MUSIC);

        if (track != null)
        {
            track.volume = volume;
        }

        return track;
    }

    public Track PlaySfx(string name, float volume = 1)
    {
        Track track = Play(name, AudioOption.SFX);

        if (track != null)
        {
            track.volume = volume;
        }

        return track;
    }

    public Track Play(string name, AudioOption opt)
    {
        if (string.IsNullOrEmpty(name) == false)
        {
            AudioClip clip = Get(name);
            if (clip != null)
            {
                return audioManager.Play(clip, opt);
            }
        }
        return null;
    }

    public AudioClip Get(string name)
    {
        // Null slots are skipped, and when names repeat the first match wins.
        return sounds.FirstOrDefault(x => x != null && x.name == name);
    }
}

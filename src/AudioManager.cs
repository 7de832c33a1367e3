using UnityEngine;

/// <summary>
/// The game's audio system: clips by name from the Sounds beside it, and the group settings kept
/// in PlayerPrefs as "Audio:GROUP:volume" and "Audio:GROUP:active".
/// </summary>
public class AudioManager : AudioStreamSystem
{
    private static readonly AudioOption[] _saveGroups = { AudioOption.GLOBAL, AudioOption.MUSIC, AudioOption.SFX };


    public void Load()
    {
        foreach (AudioOption group in _saveGroups)
        {
            AudioGroupDetail detail = this[group];
            detail.volume = PlayerPrefs.GetFloat(_Key(group, "volume"), detail.volume);
            detail.active = PlayerPrefs.GetInt(_Key(group, "active"), detail.active ? 1 : 0) != 0;
        }
    }


    public void Save()
    {
        foreach (AudioOption group in _saveGroups)
        {
            AudioGroupDetail detail = this[group];
            PlayerPrefs.SetFloat(_Key(group, "volume"), detail.volume);
            PlayerPrefs.SetInt(_Key(group, "active"), detail.active ? 1 : 0);
        }
        PlayerPrefs.Save();
    }


    public AudioClip GetAudioClip(string name)
    {
        return GetComponent<Sounds>().Get(name);
    }


    private static string _Key(AudioOption group, string value)
    {
        return "Audio:" + group + ":" + value;
    }
}

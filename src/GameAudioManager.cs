/*
 * Plays one-shot sounds and one looping music track through two AudioSources that Awake adds to
 * this GameObject. Clips are loaded by name from Resources under Audio/ and cached. The sound and
 * music switches are kept in PlayerPrefs as 1 or 0 and default to on. The sound switch is checked
 * at every play. The music switch only mutes or unmutes its source, so a track keeps its place and
 * resumes when music is enabled again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameAudioManager : MonoBehaviour
{
    public static GameAudioManager Instance;

    private AudioSource m_pSoundsSource;
    private AudioSource m_pMusicSource;
    private Dictionary<string, AudioClip> m_kClips = new Dictionary<string, AudioClip>();

    void Awake()
    {
        Instance = this;
        m_pSoundsSource = gameObject.AddComponent<AudioSource>();
        m_pMusicSource = gameObject.AddComponent<AudioSource>();
        m_pMusicSource.loop = true;
        m_pMusicSource.mute = !MusicsEnabled;
    }

    public bool SoundsEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("SoundsEnabled", 1) > 0;
        }
    }

    public bool MusicsEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("MusicsEnabled", 1) > 0;
        }
    }

    public void EnableSounds()
    {
        SaveSwitch("SoundsEnabled", true);
    }

    public void DisableSounds()
    {
        SaveSwitch("SoundsEnabled", false);
    }

    public void EnableMusics()
    {
        SaveSwitch("MusicsEnabled", true);
        m_pMusicSource.mute = false;
    }

    public void DisableMusics()
    {
        SaveSwitch("MusicsEnabled", false);
        m_pMusicSource.mute = true;
    }

    void SaveSwitch(string strKey, bool bOn)
    {
        PlayerPrefs.SetInt(strKey, bOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void PlaySound(string strName)
    {
        PlaySoundWithPitch(strName, 1.0f, 1.0f);
    }

    public void PlaySound(string strName, float fVolume)
    {
        PlaySoundWithPitch(strName, fVolume, 1.0f);
    }

    public void PlaySound(string strName, bool bRandomPitch)
    {
        PlaySoundWithPitch(strName, 1.0f, bRandomPitch ? Random.Range(0.9f, 1.1f) : 1.0f);
    }

    // Plays a random numbered variant: prefix + two digits from iMin to iMax, e.g. "heal_impact_02".
    public void PlaySoundRangeMinMax(string strPrefix, int iMin, int iMax)
    {
        PlaySoundRangeMinMax(strPrefix, iMin, iMax, 1.0f);
    }

    /// <summary>
    /// A call with three ints picks the min/max overload by exact match; this overload needs a
    /// float volume and starts the range at 1.
    /// </summary>
    public void PlaySoundRangeMinMax(string strPrefix, int iMax, float fVolume)
    {
        PlaySoundRangeMinMax(strPrefix, 1, iMax, fVolume);
    }

    public void PlaySoundRangeMinMax(string strPrefix, int iMin, int iMax, float fVolume)
    {
        // Random.Range with ints excludes its maximum, hence iMax + 1; values of 100 or more print
        // as three digits.
        PlaySound(strPrefix + Random.Range(iMin, iMax + 1).ToString("00"), fVolume);
    }

    public void PlaySoundWithPitch(string strName, float fVolume, float fPitch)
    {
        if (!SoundsEnabled)
        {
            return;
        }

        m_pSoundsSource.pitch = fPitch;
        m_pSoundsSource.PlayOneShot(GetClip(strName), fVolume);
    }

    public void PlayMusic(string strName, float fVolume)
    {
        m_pMusicSource.clip = GetClip(strName);
        m_pMusicSource.volume = fVolume;
        m_pMusicSource.Play();
    }

    public bool IsPlayingMusic(string strName)
    {
        return m_pMusicSource.isPlaying && m_pMusicSource.clip.name == strName;
    }

    AudioClip GetClip(string strName)
    {
        AudioClip pClip;
        if (!m_kClips.TryGetValue(strName, out pClip))
        {
            pClip = Resources.Load<AudioClip>("Audio/" + strName);
            // A clip that Resources.Load cannot find is cached as null too, so later calls for
            // that name do not try to load it again.
            m_kClips.Add(strName, pClip);
        }

        return pClip;
    }
}

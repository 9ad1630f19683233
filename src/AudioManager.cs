/*
 * Plays UI sounds, ambient loops and music through three assigned AudioSources, loading clips by
 * name from Resources and caching them for later calls. Named calls check a cache first. On a
 * miss, a coroutine loads the clip asynchronously, stores it when found, and then calls the
 * clip-taking overload, which logs a warning if the load returned nothing. Music and ambient share
 * one cache and the Audio/Music folder, while UI sounds use their own cache and Audio/SFX. Sound
 * and music volumes are read from GameManager global variables and written back to them, which is
 * how mute settings persist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AudioManager : MonoBehaviour {

    public AudioSource MusicSource;
    public AudioSource AmbientSource;
    public AudioSource SoundsSource;

    /// <summary>
    /// Keyed by the name passed in, not the full resource path, and holds clips for both PlayMusic
    /// and PlayAmbient.
    /// </summary>
    protected Hashtable MusicCache;
    protected Hashtable SoundsCache;

    protected float m_MusicVolume = 1f;
    /// <summary>
    /// Never read from or written to global variables, so ambient volume always starts at 0.7.
    /// </summary>
    protected float m_AmbientVolume = 0.7f;
    protected float m_SoundVolume = 0.8f;

    public float MusicVolume
    {
        get
        {
            return m_MusicVolume;
        }
    }

    public float AmbientVolume
    {
        get
        {
            return m_AmbientVolume;
        }
    }

    public float SoundVolume
    {
        get
        {
            return m_SoundVolume;
        }
    }

    void Awake()
    {
        MusicCache = new Hashtable();
        SoundsCache = new Hashtable();

        // The defaults here match the field initializers, so a missing stored value leaves the
        // volume unchanged.
        m_MusicVolume = GameManager.GetGlobalVar<float>("MusicVolume", 1f);
        m_SoundVolume = GameManager.GetGlobalVar<float>("SoundVolume", 0.8f);
    }

    public void PlayUISound(AudioClip clip, float volume = 1f)
    {
        if (clip != null)
        {
            // The final level is the stored setting times the per-call factor: with SoundVolume
            // 0.8 and volume 0.5, the source plays at 0.4.
            SoundsSource.volume = SoundVolume * volume;
            SoundsSource.PlayOneShot(clip);
        } else
        {
            Debug.LogWarning("Audio clip is null");
        }
    }

    public void PlayUISound(string audio, float volume = 1f)
    {
        if (SoundsCache.Contains(audio)) {
            PlayUISound(SoundsCache[audio] as AudioClip, volume);
        } else {
            // On a cache miss the clip loads asynchronously and plays a few frames later. Two
            // calls for the same uncached name both start loads, and the second replaces the
            // first's cache entry.
            StartCoroutine(LoadSound(audio, delegate (AudioClip clip) {
                PlayUISound(clip, volume);
            }));
        }
    }

    public void Play3DSound(GameObject parent, AudioClip clip, float volume = 1f)
    {
        if (parent != null)
        {
            // Each 3D sound gets its own temporary child object, so it follows the parent's
            // position.
            AudioSource source = new GameObject("3DSound", typeof(AudioSource)).GetComponent<AudioSource>();
            source.transform.SetParent(parent.transform);

            source.volume = SoundVolume * volume;
            source.PlayOneShot(clip);

            // The object is destroyed once the clip's length has passed, after the one-shot has
            // finished.
            Destroy(source.gameObject, clip.length);
        }
        else
        {
            // With no parent, the clip plays as a 2D UI sound instead.
            PlayUISound(clip, volume);
        }
    }

    public void PlayAmbient(AudioClip clip, float volume = 1f, bool loop = true)
    {
        // Asking for the clip already assigned does nothing, so a looping track is not restarted
        // and its volume stays as it was.
        if (clip != null && clip != AmbientSource.clip)
        {
            AmbientSource.clip = clip;
            AmbientSource.loop = loop;
            AmbientSource.volume = AmbientVolume * volume;
            AmbientSource.Play();
        }
        else if (clip == null)
        {
            Debug.LogWarning("Audio clip is null");
        }
    }

    public void PlayAmbient(string audio, float volume = 1f, bool loop = true)
    {
        if (MusicCache.Contains(audio))
        {
            PlayAmbient(MusicCache[audio] as AudioClip, volume, loop);
        } else
        {
            StartCoroutine(LoadMusic(audio, delegate (AudioClip clip) {
                PlayAmbient(clip, volume, loop);
            }));
        }
    }

    public void PlayMusic(AudioClip clip, float volume = 1f, bool loop = true)
    {
        if (clip != null && clip != MusicSource.clip)
        {
            MusicSource.clip = clip;
            MusicSource.loop = loop;
            MusicSource.volume = MusicVolume * volume;
            MusicSource.Play();
        } else if (clip == null)
        {
            Debug.LogWarning("Audio clip is null");
        }
    }

    public void PlayMusic(string audio, float volume = 1f, bool loop = true)
    {
        if (MusicCache.Contains(audio)) {
            PlayMusic(MusicCache[audio] as AudioClip, volume, loop);
        } else {
            StartCoroutine(LoadMusic(audio, delegate (AudioClip clip) {
                PlayMusic(clip, volume, loop);
            }));
        }
    }

    public void StopSounds()
    {
        SoundsSource.Stop();
    }

    public void StopMusic()
    {
        MusicSource.Stop();
    }

    public void ClearSoundsCache()
    {
        StartCoroutine(ClearSounds());
    }
    #region Coroutines

    protected IEnumerator ClearSounds()
    {
        // Enumerates a copy so that a LoadSound finishing during the yields can add to the live
        // cache without breaking this loop. Such entries are dropped when the cache is replaced
        // below.
        foreach (DictionaryEntry pair in new Hashtable(SoundsCache))
        {
            Resources.UnloadAsset(pair.Value as UnityEngine.Object);
            // Unloads one clip per frame.
            yield return 0;
        }

        SoundsCache = new Hashtable();
    }

    protected IEnumerator LoadMusic(string audio, Action<AudioClip> result)
    {
        ResourceRequest request = Resources.LoadAsync<AudioClip>("Audio/Music/" + audio);

        // Polls once a frame until the asynchronous load completes.
        while (!request.isDone)
        {
            yield return 0;
        }

        // A missing resource is not cached, so each later request for it tries the load again.
        if (request.asset != null)
        {
            MusicCache[audio] = request.asset as AudioClip;
        }

        // The callback runs even when the asset is null, so callers reach the warning in the clip
        // overload.
        if (result != null)
        {
            result(request.asset as AudioClip);
        }
    }

    protected IEnumerator LoadSound(string audio, Action<AudioClip> result)
    {
        ResourceRequest request = Resources.LoadAsync<AudioClip>("Audio/SFX/" + audio);

        while (!request.isDone)
        {
            yield return 0;
        }

        if (request.asset != null)
        {
            SoundsCache[audio] = request.asset as AudioClip;
        }

        if (result != null)
        {
            result(request.asset as AudioClip);
        }
    }
    #endregion

    public void MuteSound(bool mute)
    {
        // Unmuting restores the default 0.8, not any earlier value, and the result is stored so
        // that the next Awake reads it back.
        m_SoundVolume = mute ? 0f : 0.8f;
        SoundsSource.mute = mute;
        SoundsSource.volume = m_SoundVolume;
        GameManager.SetGlobalVar<float>("SoundVolume", SoundVolume);
    }

    public void MuteMusic(bool mute)
    {
        // Same as MuteSound, with 1 as the unmuted level.
        m_MusicVolume = mute ? 0f : 1f;
        MusicSource.mute = mute;
        MusicSource.volume = m_MusicVolume;
        GameManager.SetGlobalVar<float>("MusicVolume", MusicVolume);
    }

}

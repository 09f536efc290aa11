using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the menus', music and items' clips, and sets the mixers' "master_volume" (dB: 0 full,
/// -80 silent). Mixer order: 0 master, 1 music, 2 effects, 3 cars.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Singleton: the first AudioManager to wake is kept, and any later one destroys its whole
    /// GameObject, including the other components on it.
    /// </summary>
    public static AudioManager instance;

    const int MUSIC_MIXER = 1;
    const int CAR_MIXER = 3;
    const float SILENT = -80;

    public AudioMixer[] audio_mixers;
    public CharactersAudio[] characters_audio_clip;

    [Header("Clips")]
    public AudioClip[] items_clips;             //Indices que usan los items (ItemType; 9 aceite pisado, 10 triple armado)
    public AudioClip[] buttons_clips;
    public AudioClip background_clip;
    public AudioClip loading_clip;

    [Header("Sources")]
    public AudioSource background_source;       //Musica de carrera y de carga
    public AudioSource buttons_source;

    [Header("Transitions")]
    public float fade_time = 1.0f;              //Segundos de BackgroundFadeIn y CarRace
    Dictionary<int, float> mixer_volumes = new Dictionary<int, float>();
    Dictionary<int, Coroutine> mixer_fades = new Dictionary<int, Coroutine>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void PlayItemSound(AudioSource source, int clip, bool loop)
    {
        // clip indexes items_clips directly, so an index outside the array throws.
        source.clip = items_clips[clip];
        source.loop = loop;
        source.Play();
    }

    public void StopItemSound(AudioSource source)
    {
        // Unity's bool check is also false for a destroyed source, so a car removed mid-sound is
        // skipped.
        if (source)
        {
            source.Stop();
        }
    }

    public void PlayButtonSound(int button)
    {
        buttons_source.clip = buttons_clips[button];
        buttons_source.Play();
    }

    public void PlayBackgroundSound()
    {
        background_source.clip = background_clip;
        background_source.Play();
    }

    public void StopBackgroundSound()
    {
        background_source.Stop();
    }

    public void PlayLoadingSound()
    {
        background_source.clip = loading_clip;
        background_source.Play();
    }

    public void BackgroundFadeInTransition()
    {
        MixerTransition(MUSIC_MIXER, 0, fade_time);
    }

    /// <summary>
    /// Silences the music over time seconds; 0 silences it at once.
    /// </summary>
    public void BackgroundFadeOutTransition(float time)
    {
        MixerTransition(MUSIC_MIXER, SILENT, time);
    }

    /// <summary>
    /// Car engines heard at once at volume dB, on the grid before the race starts.
    /// </summary>
    public void CarStartTransition(int volume)
    {
        MixerTransition(CAR_MIXER, volume, 0);
    }

    /// <summary>
    /// Car engines brought to volume dB over fade_time when the race starts.
    /// </summary>
    public void CarRaceTransition(int volume = 0)
    {
        MixerTransition(CAR_MIXER, volume, fade_time);
    }

    public void CarOffTransition()
    {
        MixerTransition(CAR_MIXER, SILENT, 0);
    }

    void MixerTransition(int mixer, float volume, float time)
    {
        Coroutine fade;
        // Only one fade runs per mixer: a new transition stops the running one, so two coroutines
        // never write the same mixer in the same frame.
        if (mixer_fades.TryGetValue(mixer, out fade) && fade != null)
        {
            StopCoroutine(fade);
        }
        mixer_fades[mixer] = StartCoroutine(MixerFade(mixer, volume, time));
    }

    IEnumerator MixerFade(int mixer, float volume, float time)
    {
        float from;
        // A mixer never set through this class is taken to start at 0 dB. A first
        // BackgroundFadeOutTransition(2) then goes 0 → -80, reaching -40 at t = 1 s.
        if (!mixer_volumes.TryGetValue(mixer, out from))
        {
            from = 0;
        }
        // time of 0 or less skips the loop and sets the target at once. t can overshoot time, so
        // the last line sets the exact target.
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            SetMixerVolume(mixer, Mathf.Lerp(from, volume, t / time));
            yield return null;
        }
        SetMixerVolume(mixer, volume);
    }

    void SetMixerVolume(int mixer, float volume)
    {
        // Stored before SetFloat so an interrupted fade's successor starts from the last value
        // actually applied.
        mixer_volumes[mixer] = volume;
        audio_mixers[mixer].SetFloat("master_volume", volume);
    }
}

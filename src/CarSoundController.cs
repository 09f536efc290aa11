/*
 * Plays a kart's engine, skid and character voice sounds from the AudioSource components on the
 * same object. Start gathers those sources in component order and starts CarMotorSound. Each
 * frame, CarMotorSound sets the engine pitch from speed, using NetworkSyncTransform's velocity
 * when that component exists and the rigidbody otherwise. InitializePitchValues adds character,
 * wheel and engine modifiers to the pitch range and picks the character whose victory and hit
 * clips are played, so it has to run before those clips are requested.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarSoundController : MonoBehaviour
{
    private NetworkSyncTransform networksync;
    private Rigidbody car_rigidbody;

    [Header("Motor Sound Configuration")]
    [Space(5)]
    public float pitch_init_value = 0.4f; //default 0.4f;
    public float pitch_max_increment = 0.6f; //default 0.6f;

    /// <summary>
    /// Top speed read once in Start from CarControllerBA, used as the denominator of the pitch
    /// formula.
    /// </summary>
    float max_speed;
    /// <summary>
    /// Used by position: 0 engine, 1 skid, 3 victory and 4 hit, so the AudioSource components must
    /// stay in that order.
    /// </summary>
    private List<AudioSource> audio_sources = new List<AudioSource>();
    private bool playing_skid_audio;
    int selected_character;

    // Use this for initialization
    void Start()
    {
        if (GetComponent<NetworkSyncTransform>())
        {
            networksync = GetComponent<NetworkSyncTransform>();
        }
        car_rigidbody = GetComponent<Rigidbody>();
        if (GetComponent<CarControllerBA>())
        {
            max_speed = GetComponent<CarControllerBA>().max_speed;
        }

        audio_sources.AddRange(GetComponents<AudioSource>());

        StartCoroutine("CarMotorSound");
    }

    public bool Is_Playing_Audio
    {
        get
        {
            return playing_skid_audio;
        }
    }

    public void PlaySkidAudio(bool play)
    {
        // The flag keeps repeated calls from restarting or re-stopping the skid clip.
        if (play && playing_skid_audio == false)
        {
            playing_skid_audio = true;
            audio_sources[1].Play();
        }
        else if (!play && playing_skid_audio == true)
        {
            playing_skid_audio = false;
            audio_sources[1].Stop();
        }
    }

    public void InitializePitchValues(int character, int wheel, int engine)
    {
        // Adds to the current values, so each call stacks the modifiers again.
        pitch_init_value += GameStore.instance.character_stats[character].sound_pitch_min;
        pitch_init_value += GameStore.instance.wheels_stats[wheel].sound_pitch_min;
        pitch_init_value += GameStore.instance.engines_stats[engine].sound_pitch_min;

        pitch_max_increment += GameStore.instance.character_stats[character].sound_pitch_max;
        pitch_max_increment += GameStore.instance.wheels_stats[wheel].sound_pitch_max;
        pitch_max_increment += GameStore.instance.engines_stats[engine].sound_pitch_max;

        if (GetComponent<NetworkPlayerController>())
        {
            selected_character = GetComponent<NetworkPlayerController>().selected_character;
        }
        else
        {
            selected_character = GetComponent<CarControllerBA>().selected_character;
        }
    }

    public void PlayCharacterWinAnimationAudio()
    {
        audio_sources[3].clip = AudioManager.instance.characters_audio_clip[selected_character].victory;
        audio_sources[3].Play();
    }

    public void PlayCharacterHitAnimationAudio()
    {
        audio_sources[4].clip = AudioManager.instance.characters_audio_clip[selected_character].hit;
        audio_sources[4].Play();
    }

    IEnumerator CarMotorSound()
    {
        // The engine clip starts at a random offset between 0.1 and 1.2 seconds.
        audio_sources[0].time = Random.Range(0.1f, 1.2f);
        while (true)
        {
            if (networksync != null)
            {
                // Pitch rises linearly with speed: with start 0.4 and increment 0.6, half of
                // max_speed gives 0.7 and max_speed gives 1.0.
                audio_sources[0].pitch = pitch_init_value + (networksync.pVelocity * 3.6f) / max_speed * pitch_max_increment;
            }
            else
            {
                audio_sources[0].pitch = pitch_init_value + (car_rigidbody.velocity.magnitude * 3.6f) / max_speed * pitch_max_increment;
            }
            yield return true;
        }
    }
}

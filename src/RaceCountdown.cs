/*
 * Runs the start-of-race semaphore: after StartCounter, a coroutine lights three green sprites one
 * second apart with sounds, then starts the race either through the lobby's network delegate or
 * the local RaceManager. A second later it stops the countdown and fires the animator's hide
 * trigger. Enabling the object turns the sprites off, so each countdown starts dark.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class RaceCountdown : MonoBehaviour {

    public Text countdown_text;

    AudioSource audio_source;

    Animator _animator;
    /// <summary>
    /// Hashed once and shared by all instances, so SetTrigger takes an integer instead of looking
    /// up the name on each call.
    /// </summary>
    static int hide_semaphore = Animator.StringToHash("hide");
    
    public List<GameObject> green_sprites_list = new List<GameObject>();
    public List<AudioClip> audio_list = new List<AudioClip>();

    void Start () {
        audio_source = GetComponent<AudioSource> ();
        _animator = GetComponent<Animator>();
    }

    void OnEnable ()
    {
        green_sprites_list[0].SetActive(false);
        green_sprites_list[1].SetActive(false);
        green_sprites_list[2].SetActive(false);
    }

    public void StartCounter()
    {
        StartCoroutine("StartRaceCountdown");
    }

    public void HideSemaphore ()
    {
        StopCoroutine("StartRaceCountdown");
        _animator.SetTrigger(hide_semaphore);
    }

    /// <summary>
    /// Clears the three sprites and turns the object off, leaving it ready for the next OnEnable.
    /// </summary>
    void ResetAndDeactivate ()
    {
        green_sprites_list[0].SetActive(false);
        green_sprites_list[1].SetActive(false);
        green_sprites_list[2].SetActive(false);
        gameObject.SetActive(false);
    }

    IEnumerator StartRaceCountdown ()
    {
        yield return new WaitForSeconds (1.0f);
        audio_source.clip = audio_list[0];
        audio_source.Play ();
        green_sprites_list [0].SetActive (true);
        yield return new WaitForSeconds (1.0f);
        // Replays the clip already set, so the first two lights share audio_list[0] and only the
        // third uses audio_list[1].
        audio_source.Play ();
        green_sprites_list [1].SetActive (true);
        yield return new WaitForSeconds (1.0f);
        audio_source.clip = audio_list[1];
        audio_source.Play ();
        green_sprites_list [2].SetActive (true);

        //Si el juego es online
        if (LobbyManagerController.instance.isNetworkActive)
            LobbyManagerController.instance.startRaceDelegate ();
        else
            RaceManager.Instance.StartRace ();

        yield return new WaitForSeconds(1f);

        HideSemaphore();

        yield return true;
	}

}

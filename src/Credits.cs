/*
 * Scrolls a credits object by moving a goal point upward at a steady rate each frame while a
 * coroutine drags animation_target toward that goal at its own speed. Update advances the goal and
 * starts the coroutine once per animation run, and clearing animate stops it. InitializeCredits,
 * also run when a 2D trigger is entered, snaps the target back to its recorded start and restarts
 * the scroll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class Credits : MonoBehaviour
{

    public bool animate = true;


    public Transform animation_target;

    public float offset_target_position = 120f;
    public float animation_speed = 1;

    [Header("Debug Only")]
    public Transform debug_target;

    /// <summary>
    /// start_pos is captured in Start; a zero vector is treated as unset and skipped when
    /// resetting.
    /// </summary>
    Vector3 start_pos = Vector3.zero;
    Vector3 new_pos = Vector3.zero;

    /// <summary>
    /// The same enumerator instance is stopped and restarted, so its infinite loop just resumes.
    /// </summary>
    IEnumerator animation_corrutine;
    bool on_animation;

    void Start()
    {
        start_pos = animation_target.position;
        animation_corrutine = LerpAnimationCorrutine();

        new_pos = animation_target.position;
    }

    void Update()
    {
        if (animate)
        {
            // The goal rises offset_target_position units per second; with 120 and animation_speed
            // 1, the goal climbs 120 units per second while the target moves at most 1.
            new_pos.y += offset_target_position * Time.deltaTime;

            if (!on_animation)
            {
                on_animation = true;
                StartCoroutine(animation_corrutine);
            }

            if (debug_target)
            {
                debug_target.position = new_pos;
            }
        }
        else
        {
            on_animation = false;
            StopCoroutine(animation_corrutine);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        InitializeCredits();
    }

    public void InitializeCredits()
    {
        animate = false;
        on_animation = false;
        StopCoroutine(animation_corrutine);
        animation_target.gameObject.SetActive(false);

        // Requires Start to have run so that animation_corrutine is set before it is stopped.
        if (start_pos != Vector3.zero)
        {
            animation_target.position = start_pos;
        }
        new_pos = animation_target.position;

        animation_target.gameObject.SetActive(true);
        animate = true;
    }

    IEnumerator LerpAnimationCorrutine()
    {
        bool flag = true;
        while (flag)
        {
            animation_target.position = Vector3.MoveTowards(animation_target.position,
                new_pos, animation_speed * Time.deltaTime);
            yield return true;
        }
    }

}

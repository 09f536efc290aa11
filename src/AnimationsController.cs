/*
 * Feeds a character Animator from the car each frame: Update eases a steer value toward
 * _steering_target and writes a 0..1 accelerate value from the car's speed, while WinAnimnation
 * fires a win trigger and plays its audio. Start must run first, since it caches the car, its
 * sound controller, the Animator under character_container and, in multiplayer only, the network
 * components that the speed path reads.
 */
using UnityEngine;

public class AnimationsController : MonoBehaviour
{
    /// <summary>
    /// Public but hidden from the inspector; this class only reads it, as the steer value to ease
    /// toward.
    /// </summary>
    [HideInInspector]
    public float _steering_target=0;
    private CarControllerBA _car;
    private CarSoundController _sound_controller;

    private NetworkPlayerController _network_car;
    private NetworkSyncTransform _network_sync;
    private Animator _target_animator;

    public float _steering_speed=1;
    private float _accelerate_temp;
    /// <summary>
    /// Parameter IDs are hashed once here, so each SetFloat or SetTrigger call avoids a lookup by
    /// name.
    /// </summary>
    int _accelerate = Animator.StringToHash("accelerate");
    int _steer = Animator.StringToHash("steer");
    int _win_race = Animator.StringToHash("win_race");
    float _steer_temp = 0f;

    void Start()
    {
        _car = GetComponent<CarControllerBA>();
        _sound_controller = GetComponent<CarSoundController>();

        if (UIManager.instance.SelectedMode == RaceMode.MultiPlayer)
        {
            _network_car = GetComponent<NetworkPlayerController>();
            _network_sync = GetComponent<NetworkSyncTransform>();
        }

        _target_animator = _car.character_container.GetComponentInChildren<Animator>();

    }

    private void Update()
    {
        SteerAnimation();
        AccelerateAnimation();
    }



    private void AccelerateAnimation()
    {
        if (UIManager.instance.SelectedMode != RaceMode.MultiPlayer)
        {
            // The clamp keeps it in 0..1, e.g. speed 30 of max_speed 60 gives 0.5.
            _accelerate_temp = Mathf.Clamp((_car.speed / _car.max_speed), 0f, 1f);
        }
        else
        {
            // A networked car reads the synced speed (m/s), as CarSoundController does.
            _accelerate_temp = Mathf.Clamp((_network_sync.pVelocity * 3.6f / _car.max_speed), 0f, 1f);
        }

        _target_animator.SetFloat(_accelerate, _accelerate_temp);

    }

    private void SteerAnimation()
    {
        // Eases toward a non-zero target until within 0.01 of it, then snaps. With a zero
        // target it eases back until under 0.01, then snaps to 0.
        if (_steering_target!=0f && Mathf.Abs(_steering_target - _steer_temp) >= 0.01)
        {
            // Lerp with t = _steering_speed * deltaTime closes a fixed share of the gap each
            // frame. For example, speed 1 at 0.02 s moves the value from 0 toward 1 by 0.02.
            _steer_temp = Mathf.Lerp(_steer_temp, _steering_target, _steering_speed * Time.deltaTime);                
        }else if (_steering_target==0f && Mathf.Abs(_steer_temp)-0.01 >= Mathf.Abs(_steering_target))
        {
            _steer_temp = Mathf.Lerp(_steer_temp, _steering_target, _steering_speed * Time.deltaTime);
        }else
        {
            _steer_temp = _steering_target;
        }


        _target_animator.SetFloat(_steer, _steer_temp);


    }

    public void WinAnimnation()
    {
        _target_animator.SetTrigger(_win_race);
        _sound_controller.PlayCharacterWinAnimationAudio();
    }



}

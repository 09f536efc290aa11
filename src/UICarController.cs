/*
 * Turns on-screen button presses and optional device tilt into throttle, brake and steering values
 * for a car. The public handlers only set flags. Update reads those flags each frame, eases
 * acceleration and steering toward their targets with Lerp, and passes them to the car. A held
 * brake first slows the car, and only switches to reverse once its rounded speed reaches zero.
 * Releasing the brake mirrors this back to forward.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICarController : MonoBehaviour
{
    public CarControllerBA car;
    public ItemsManager itemsManager;
    /// <summary>
    /// Force passed to BreakCar while the car still moves against the requested direction.
    /// </summary>
    public float break_ammount = 300;

    public bool breaking;
    public bool reversing;

    /// <summary>
    /// 0 means straight, 1 left and 2 right; Update reads it every frame.
    /// </summary>
    public int steering;
    public float acceleration_ammount;
    public float steer_ammount;
    /// <summary>
    /// Lerp factors are multiplied by deltaTime, so at 0.01 and 60 fps each frame closes about
    /// 0.017 percent of the remaining gap.
    /// </summary>
    public float acc_interpolation_speed = 0.01f;
    public float deacc_interpolation_speed = 0.01f;
    public float steer_interpolation_speed = 0.01f;

    [Space(5)]
    [Header("Single Player UI Controller")]
    public List<GameObject> singlePlayerUI;
    [Space(5)]
    [Header("Time Trial UI Controller")]
    public List<GameObject> timeTrialUI;
    [Space(5)]
    [Header("Multiplayer UI Controller")]
    public List<GameObject> multiplayerUI;

    private void Update()
    {
        if (car)
        {
            if (!breaking)
            {
                // Speed in m/s times 3.6 gives km/h, and rounding treats anything under 0.5 km/h
                // as stopped. While the car still moves with the reversing flag set, it is braked
                // first and forward drive begins only after it stops.
                if (Mathf.RoundToInt(car.GetCarRigidbody().velocity.magnitude * 3.6f) != 0 && reversing)
                {
                    acceleration_ammount = 0;
                    car.AccelerateCar(acceleration_ammount);
                    
                    car.BreakCar(break_ammount);
                }
                else
                {
                    reversing = false;
                    // Lerp only approaches 1 and never reaches it, so the value snaps to 1 past
                    // 0.95.
                    if (acceleration_ammount <= 0.95f)
                    {
                        acceleration_ammount = Mathf.Lerp(acceleration_ammount, 1, acc_interpolation_speed * Time.deltaTime);
                    }
                    else
                    {
                        acceleration_ammount = 1;
                    }
                    car.AccelerateCar(acceleration_ammount);
                }
                
            }
            else
            {
                // Mirrors the forward case: a moving car that is not yet reversing is braked to a
                // stop before reverse throttle is applied.
                if (Mathf.RoundToInt(car.GetCarRigidbody().velocity.magnitude * 3.6f) != 0 && !reversing)
                {
                    acceleration_ammount = 0;
                    car.AccelerateCar(acceleration_ammount);

                    car.BreakCar(break_ammount);
                }
                else
                {
                    reversing = true;
                    if (acceleration_ammount >= -0.95f)
                    {
                        acceleration_ammount = Mathf.Lerp(acceleration_ammount, -1, deacc_interpolation_speed * Time.deltaTime);
                    }
                    else
                    {
                        acceleration_ammount = -1;
                    }
                    car.AccelerateCar(acceleration_ammount);
                }

            }

            // When tilt control is on, the ±0.15 dead zone sets steering every frame and
            // overwrites any button input.
            if (UIManager.instance.accelerometer_toggle.isOn)
            {
                if (Input.acceleration.x > 0.15f)
                {
                    Turn_Right();
                }
                else if (Input.acceleration.x < -0.15f)
                {
                    Turn_Left();
                }
                else
                {
                    StopTurning();
                }
            }

            if (steering == 1)
            {
                // Left steering eases toward -1 and snaps past -0.95.
                if (steer_ammount >= -0.95f)
                {
                    steer_ammount = Mathf.Lerp(steer_ammount, -1, steer_interpolation_speed * Time.deltaTime);
                }
                else
                {
                    steer_ammount = -1;
                }
                car.SteerCar(steer_ammount);
            }
            else if (steering == 2)
            {
                if (steer_ammount <= 0.95f)
                {
                    steer_ammount = Mathf.Lerp(steer_ammount, 1, steer_interpolation_speed * Time.deltaTime);
                }
                else
                {
                    steer_ammount = 1;
                }
                car.SteerCar(steer_ammount);
            }
            else
            {
                // With no input, steering returns to centre at once instead of easing back.
                steer_ammount = 0;
                car.SteerCar(0);
            }

        }
    }

    public void Turn_Left()
    {
        steering = 1;
    }

    public void Turn_Right()
    {
        steering = 2;
    }

    public void StopTurning()
    {
        steering = 0;
    }

    public void Break_and_Reverse()
    {
        if (car)
        {
            breaking = true;
        }
        // Throttle restarts from zero, so the new direction eases in instead of continuing from
        // the old value.
        acceleration_ammount = 0;
    }

    public void Stop_Break_and_Reverse()
    {
        if (car)
        {
            breaking = false;
        }
        acceleration_ammount = 0;
    }

    public void Shoot()
    {
        itemsManager.FireFromUI();
    }

    public void EnableUIController()
    {
       // Only the selected mode's controls are switched on; none are turned off here, and any
       // other mode enables nothing.
       switch(UIManager.instance.SelectedMode)
        {
            case RaceMode.SinglePlayer:
                foreach (GameObject control in singlePlayerUI) control.SetActive(true);
                break;
            case RaceMode.TimeTrial:
                foreach (GameObject control in timeTrialUI) control.SetActive(true);
                break;
            case RaceMode.MultiPlayer:
                foreach (GameObject control in multiplayerUI) control.SetActive(true);
                break;
        }
    }
}

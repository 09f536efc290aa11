/*
 * Drives a camera that follows a car, updated in LateUpdate. Holding look_back_key moves it to
 * front_pos facing back_look_point. Otherwise it sits at back_pos, slides sideways by the sign of
 * sided_movment, and moves along local z as the car's speed rises or falls. Each frame it also
 * eases its local height toward one of three targets chosen from the car's pitch. Every movement
 * uses Vector3.SmoothDamp with its own velocity field, so Start must run first to fetch the car's
 * components and record the resting height.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{

    public GameObject car;
    public KeyCode look_back_key = KeyCode.Z;

    CarControllerBA car_controller;
    Rigidbody car_rigidbody;

    /// <summary>
    /// Only the sign of sided_movment is read: positive eases local x toward side_movement_length,
    /// negative toward its negative, and zero back to 0.
    /// </summary>
    [HideInInspector]
    public float sided_movment = 0;

    [Space(5), Header("Side Movement")]
    public float side_movement_length = 5;
    /// <summary>
    /// These speed fields and the ones below are passed to SmoothDamp as its smoothing time, so
    /// larger values make the camera move slower.
    /// </summary>
    public float side_inc_mov_speed = 1;
    public float side_dec_mov_speed = 1;

    Vector3 side_pos = Vector3.zero;

    [Space(5), Header("Forward Movement")]
    public float forward_movement_length = 1;
    public float forward_inc_mov_speed = 1;
    public float forward_dec_mov_speed = 1;

    float current_speed = 0;
    float speed_increment;
    float forward_offset = 0;

    [Space(5), Header("Up Movement")]
    public float down_movement_min_limit = 1;

    public float up_movement_max_limit = 1;

    public float up_mov_speed = 1;
    public float down_mov_speed = 1;
    public float restore_mov_speed = 1;

    [Space(5), Header("View Positions")]
    public Transform front_pos;
    public Transform back_pos;

    public Transform front_look_point;
    public Transform back_look_point;

    public float down_threshold = 0.01f;
    public float up_threshold = 0.01f;


    /// <summary>
    /// Local y read in Start after moving to back_pos; it is the height target while the car is
    /// level.
    /// </summary>
    float start_high;

    float final_high;
    float final_mov_speed;

    /// <summary>
    /// Pitch state set each frame: 1 turning up, 2 turning down, 0 level.
    /// </summary>
    int up_down = 0;

    float x_current_rotation_diff = 0f;

    Transform look_point;
    Vector3 ref_velocity = Vector3.zero;
    Vector3 ref_velocity_forward = Vector3.zero;
    Vector3 ref_velocity_high = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        car_controller = car.GetComponent<CarControllerBA>();
        car_rigidbody = car.GetComponent<Rigidbody>();


        transform.localPosition = back_pos.localPosition;
        look_point = front_look_point;
        transform.LookAt(look_point);
        start_high = (transform.localPosition).y;

    }

    void LateUpdate()
    {

        // Pressing the key snaps the camera to the front anchor and releasing it snaps back; while
        // the key is held, the side and forward easing below is skipped.
        if (Input.GetKeyDown(look_back_key))
        {
            transform.localPosition = front_pos.localPosition;
            look_point = back_look_point;
        }

        if (Input.GetKeyUp(look_back_key))
        {
            transform.localPosition = back_pos.localPosition;
            look_point = front_look_point;
        }

        transform.LookAt(look_point);

        side_pos = transform.localPosition;

        //verify that the player is not looking back
        if (!Input.GetKey(look_back_key))
        {

            //SIDE MOVEMENT
            if (sided_movment > 0)
            {


                // Side, forward and height smoothing each keep their own velocity.
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(side_movement_length, transform.localPosition.y, transform.localPosition.z), ref ref_velocity, side_inc_mov_speed);
            }

            else if (sided_movment < 0)
            {


                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(-side_movement_length, transform.localPosition.y, transform.localPosition.z), ref ref_velocity, side_inc_mov_speed);
            }
            else
            {

                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(0, transform.localPosition.y, transform.localPosition.z), ref ref_velocity, side_dec_mov_speed);
            }

            //FORWARD MOVEMENT
            speed_increment = Mathf.RoundToInt((car_rigidbody.velocity.magnitude * 3.6f)) / (car_controller.max_speed);




            // speed_increment is the car's speed in km/h (metres per second times 3.6), rounded
            // and divided by car_controller.max_speed. A rise since last frame gives a negative
            // offset that pulls the camera back, a drop gives a positive one, and an unchanged
            // value keeps last frame's offset.
            if (speed_increment > current_speed)
            {
                forward_offset = -(speed_increment * forward_movement_length);
            }
            else if (speed_increment < current_speed)
            {



                forward_offset = speed_increment * forward_movement_length;
            }

            current_speed = speed_increment;

            // Mathf.Sign returns 1 for zero, so a zero offset takes the returning branch.
            if (Mathf.Sign(forward_offset) == -1)
            {
                // Pulling back stops at back_pos.z minus forward_movement_length: with back z -5
                // and length 1, z eases toward -5 + offset until it drops below -5.98, then is
                // held at -6.
                if (transform.localPosition.z >= (back_pos.localPosition.z - forward_movement_length + 0.02f))
                {

                    transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y, back_pos.localPosition.z + forward_offset), ref ref_velocity_forward, forward_inc_mov_speed);
                }
                else
                {

                    transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, back_pos.localPosition.z - forward_movement_length);
                }
            }
            else
            {

                // Returning eases forward until z is within 0.02 of back_pos.z, then sets it to
                // back_pos.z, even though the target can lie ahead of it.
                if (transform.localPosition.z <= (back_pos.localPosition.z - 0.02f))
                {

                    transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y, back_pos.localPosition.z + forward_offset), ref ref_velocity_forward, forward_dec_mov_speed);
                }
                else
                {

                    transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, back_pos.localPosition.z);
                }
            }


        }


        //UP AND DOWN MOVEMENT

        float x_current_rotation = car.transform.eulerAngles.x;

        // DeltaAngle turns eulerAngles.x (0 to 360) into a signed angle, so 350 becomes -10, which
        // is below -up_threshold and counts as turning up.
        x_current_rotation_diff = Mathf.DeltaAngle(0, x_current_rotation);


        if (x_current_rotation_diff < -up_threshold)
        {//the car is turning up (UP)
            up_down = 1;
        }
        else
        {
            if (x_current_rotation_diff > down_threshold)
            {//the car is turning down (DOWN)
                up_down = 2;
            }
            else
            {
                up_down = 0;// car steady (CONSTANT)
            }
        }

        if (up_down == 1)
        {//up
            final_mov_speed = up_mov_speed;
            final_high = up_movement_max_limit;
        }
        else if (up_down == 2)
        {//down
            final_mov_speed = down_mov_speed;
            final_high = down_movement_min_limit;
        }
        else
        {//constant
            final_mov_speed = restore_mov_speed;
            final_high = start_high;
        }

        // Height easing runs even while looking back, and it changes only y.
        transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(transform.localPosition.x, final_high, transform.localPosition.z), ref ref_velocity_high, final_mov_speed);

    }

}

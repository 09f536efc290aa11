/*
 * Drives a four-WheelCollider kart and reports its speed. Each FixedUpdate first lines the wheel
 * meshes up with the colliders. It then runs CarSpeed, which handles speed in km/h, boost and
 * off-road limits, the top-speed clamp and the speedometer, and then ApplyDownForce. After that it
 * either brakes a finished car or reads keyboard axes for a local player; AI and on-screen
 * controls call Move, AccelerateCar, SteerCar and BreakCar instead. max_speed and acceleration are
 * shared state: a boost timer raises them, while two frame coroutines ease them toward off-road
 * limits or back to the values captured in Start. LateUpdate runs ResetCar, which respawns a car
 * that stays flipped or stalled past a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CarControllerBA : MonoBehaviour
{
    // Is using keyboar, joystick or external controller
    public bool windows_controls = false;

    [Header("Car Configuration")]
    [Space(5)]
    public float max_speed = 800f;
    /// <summary>
    /// Motor torque handed to the wheel colliders; like max_speed it changes at run time and is
    /// eased back toward _initial_acceleration.
    /// </summary>
    public float acceleration = 30f;
    /// <summary>
    /// Full-lock front wheel angle in degrees; keyboard steering scales it by a speed curve and
    /// Move scales it by steer_stiffness.
    /// </summary>
    public float steer_angle = 30f;
    public float break_force = 30f;
    public KeyCode break_key_first = KeyCode.Alpha3;
    public KeyCode break_key_second = KeyCode.L;
    /// <summary>
    /// Rear brake torque applied when the keyboard player releases the throttle without pressing a
    /// brake key.
    /// </summary>
    public float deceleration_force = 30f;
    public float normalizing_speed_fade = 3.5f;
    public float out_side_road_fade_speed = 3.5f;
    public float out_side_road_fade_acceleration = 3.5f;
    [Range(0, 0.2f)]
    public float out_side_road_speed_loose = 0.05f;
    [Range(0, 0.2f)]
    public float out_side_road_acceleration_loose = 0.05f;
    /// <summary>
    /// Length of each per-wheel downward ray in ApplyDownForce; a wheel whose ray hits nothing
    /// within it gets extra down force.
    /// </summary>
    public float wheels_ground_offset = 0.5f;
    public float _highspeedHandBrake = 50f;
    public float _high_speed_steer_angle = 10f;
    public float _high_speed_steer_angle_at_speed = 100f;
    /// <summary>
    /// These replace max_speed and acceleration on every CarSpeed step while a boost is active.
    /// </summary>
    public float _item_top_speed = 150f;
    public float _item_top_acceleration = 150f;
    /// <summary>
    /// Off-road targets, overwritten on each pass of OutSideRoadFadeSpeed by
    /// CalculateOutsideRoadCarStats.
    /// </summary>
    public float _out_side_road_top_speed = 50f;
    public float _out_side_road_acceleration = 50f;
    /// <summary>
    /// Its local position becomes the rigidbody's centre of mass in Start, so it has to be placed
    /// in the kart's local space.
    /// </summary>
    public Transform center_of_mass;

    // Car's Camera
    public CameraController car_camera;

    // Chassis
    public GameObject chassis;

    // Character Container
    public GameObject character_container;
    /// <summary>
    /// Read by CarSoundController to pick the character voice clips when there is no
    /// NetworkPlayerController.
    /// </summary>
    [HideInInspector]
    public int selected_character;

    private AnimationsController animations_controller;
    private Rigidbody car_rigidbody;

    // Acceleration & Rotations
    private Vector3 wheel_position = Vector3.zero;
    private Quaternion wheel_rotation;
    /// <summary>
    /// Last throttle torque set by the keyboard path or AccelerateCar, exposed through Motor.
    /// </summary>
    private float motor;
    private float steer;
    /// <summary>
    /// Speed in km/h, refreshed by CarSpeed each physics step and read by ApplyDownForce and
    /// ResetCar.
    /// </summary>
    public float speed;
    // If the car has finished
    [SerializeField]
    private bool finish_race;

    // Difficulty stiffness
    private float steer_stiffness;
    /// <summary>
    /// Both stiffness factors come from the AI level of the selected cup in Start and only scale
    /// Move's steering range and brake torque.
    /// </summary>
    private float break_stiffness;

    // Force
    public float down_force_character = 30f;
    /// <summary>
    /// Per-level coefficients loaded in Start; ApplyDownForce multiplies the normal one by speed
    /// without a boost and the item one during a boost.
    /// </summary>
    public float down_force_normal;
    public float down_force_item;
    public Vector3 down_force_vector;
    /// <summary>
    /// One-element buffers, so RaycastNonAlloc keeps only the first hit and allocates nothing per
    /// step.
    /// </summary>
    private RaycastHit[] wheel_ray_hits = new RaycastHit[1];
    private RaycastHit[] transform_ray_hits = new RaycastHit[1];
    /// <summary>
    /// Distance from the kart's origin to the ground below; it keeps the last hit when a ray finds
    /// nothing and starts at 1.
    /// </summary>
    private float ground_distance = 1f;

    [Header("Skids Configuration")]
    [Space(5)]
    public GameObject skid_trails_on_road;
    [HideInInspector]
    public float item_skid_forward = 0f;
    /// <summary>
    /// Number of wheels, 0 to 4, standing on the outSideRoad layer, rebuilt each time SteerHelper
    /// runs.
    /// </summary>
    public float _out_side_road_wheels = 0f;
    /// <summary>
    /// Each flag is true while its coroutine should run; CarSpeed checks them so each coroutine
    /// starts once, and the coroutines loop while the flag stays true.
    /// </summary>
    private bool faded_out_side_road;
    public bool normalizing_speed;

    [Header("Shake Configuration")]
    [Space(5)]
    public ShakeElement shake_element;

    [Header("Wheels Models")]
    [Space(5)]
    public float wheels_rotation_speed_x = 0f;
    public float _wheels_rotation_x = 0f;
  

    [Header("Wheels Models")]
    [Space(5)]
    public Transform br_model;
    public Transform bl_model;
    public Transform fr_model;
    public Transform fl_model;

    [Header("Wheels Colliders")]
    [Space(5)]
    public WheelCollider br;
    public WheelCollider bl;
    public WheelCollider fr;
    public WheelCollider fl;
    private Vector3 wheels_raycast_direction;
    /// <summary>
    /// Written by the wheel rays in ApplyDownForce; while false, the next step adds the
    /// speed-scaled down force.
    /// </summary>
    private bool on_air;
    /// <summary>
    /// While true the ray-based down force is skipped; SteerHelper clears it one second after it
    /// finds a grounded wheel.
    /// </summary>
    private bool car_jump;
    /// <summary>
    /// True while inside a trigger named no_force_trigger, which also skips the ray-based down
    /// force.
    /// </summary>
    private bool no_force_trigger;

    // Skid marks
    [Header("Skid Marks")]
    [Space(5)]
    public SkidMarks br_skid;
    public SkidMarks bl_skid;
    public SkidMarks fr_skid;
    public SkidMarks fl_skid;
    /// <summary>
    /// Set by the first collision and only turned off again through CanDrawSkidmarks.
    /// </summary>
    private bool can_draw_skidmarks = false;

    [Header("Turbo Trails")]
    [Space(5)]
    public GameObject turbo_trails_left;
    public GameObject turbo_trails_right;

    // Is user control the car
    [Header("Configuración de Marta")]
    [Space(5)]
    public bool _is_user_control = false;
    public Transform _point_front_ray_cast;
    public float _current_torque = 0f;
    public float _reverse_torque = 0f;
    public float _maximum_steer_angle = 0f;
    public float _max_handbrake_torque = 0f;
    public float _brake_torque = 0f;
    [Range(0, 1)] public float _steer_helper = 0f; // 0 is raw physics , 1 the car will grip in the direction it is facing
    /// <summary>
    /// Captured in Start and used as the baseline for off-road losses and post-boost normalization.
    /// </summary>
    public float _initial_max_speed = 0f;
    public float _initial_acceleration = 0f;

    /// <summary>
    /// Clamped copies of Move's last inputs, stored here only.
    /// </summary>
    private float _accel_input;
    private float _brake_input;
    private float _steering;
    private float _handbrake;

    private bool _out_side_road_hit;
    private WheelHit wheelhit;
    private WheelCollider _current_wheel;

    // Items variable velocity
    private bool _actived_item_velocity = false;
    /// <summary>
    /// Yaw in degrees from the previous completed SteerHelper call.
    /// </summary>
    private float _old_rotation;
    private bool stopped_car;

    private RaceCarController race_car_controller;
    private NetworkPlayerController network_player_controller;
    /// <summary>
    /// Seconds a flip or stall must last before ResetCar respawns a user car (3) or an AI car
    /// (1.5).
    /// </summary>
    private const float _time_restart = 3f;
    private const float _time_restart_ia = 1.5f;
    /// <summary>
    /// ResetCar compares this with speed in km/h, while the R-key check compares it with squared
    /// velocity, where 3 means below about 1.73 m/s.
    /// </summary>
    private const float _minVelocityForRestart = 3.0f;
    /// <summary>
    /// Seconds the current restart condition has held without a break.
    /// </summary>
    private float resetTime;
    /// <summary>
    /// The running boost timer, kept so that a new boost can stop it.
    /// </summary>
    private IEnumerator coroutine;

    /// <summary>
    /// Tilt in degrees past which ResetCar treats the kart as flipped.
    /// </summary>
    private const int maxAngle = 85;

    /// <summary>
    /// Cubic coefficients, highest power first, for the keyboard steering multiplier as a function
    /// of speed: the factor is 1 at speed 0 and works out to about 0.5 at 100 km/h.
    /// </summary>
    private static readonly double[] _stiffnessWheel = new double[] { 1.785714285714285e-06, -0.0002559523809523806, 0.002738095238095234, 1d };

    /// <summary>
    /// Setting this true makes FixedUpdate add brake torque every step and makes Move replace AI
    /// inputs with a stop request.
    /// </summary>
    public bool FinishRace
    {
        get
        {
            return finish_race;
        }

        set
        {
            finish_race = value;
        }
    }

    public float CurrentSpeed
    {
        get
        {
            return speed;
        }
    }

    public bool StoppedCar
    {
        get
        {
            return stopped_car;
        }

        set
        {
            stopped_car = value;
        }
    }

    public float Motor
    {
        get
        {
            return motor;
        }
    }

    public bool CarJump
    {
        get
        {
            return car_jump;
        }

        set
        {
            car_jump = value;
        }
    }

    public float Down_Force_Character
    {
        get
        {
            return down_force_character;
        }

        set
        {
            down_force_character = value;
        }
    }

    public bool CanDrawSkidmarks
    {
        get
        {
            return can_draw_skidmarks;
        }

        set
        {
            can_draw_skidmarks = value;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The rigidbody is reached through a wheel collider's attachedRigidbody before
        // car_rigidbody is assigned.
        br.attachedRigidbody.centerOfMass = center_of_mass.localPosition;

        race_car_controller = GetComponent<RaceCarController>();
        car_rigidbody = GetComponent<Rigidbody>();


        // network_player_controller is fetched only in multiplayer and stays null otherwise; later
        // uses sit behind multiplayer or network-active checks.
        if (UIManager.instance.SelectedMode == RaceMode.MultiPlayer)
        {
            network_player_controller = GetComponent<NetworkPlayerController>();
        }

        animations_controller = GetComponent<AnimationsController>();

        if (Application.isMobilePlatform)
        {
            windows_controls = false;
        }
        else
        {
            windows_controls = true;
        }
        // If windows controls ( mando o windows )
        if (!windows_controls)
        {
            // Binds the on-screen controls only for the local networked player, or for any car
            // with no network controller; && binds tighter than ||.
            if (network_player_controller && network_player_controller.isLocalPlayer || !network_player_controller)
            {
                UIManager.instance.GetUICarController().car = this;
                UIManager.instance.GetUICarController().itemsManager = GetComponent<ItemsManager>();
                UIManager.instance.GetUICarController().EnableUIController();
            }
        }

        // The skid trail object comes from RaceManager and replaces whatever was set in the
        // Inspector.
        skid_trails_on_road = RaceManager.Instance.skid_trails_on_road_instanced;

        // The baselines are captured here, before a boost or off-road fade can change them.
        _initial_max_speed = max_speed;
        _initial_acceleration = acceleration;

        // Stiffness is read from the entry for the selected cup.
        steer_stiffness = GameStore.instance.ia_level_per_cups[UIManager.instance.SelectedCup].steer_angle_stiffness;
        break_stiffness = GameStore.instance.ia_level_per_cups[UIManager.instance.SelectedCup].break_force_stiffness;
        // The down-force table is indexed by the first loaded scene's build index minus one, so
        // the scene at build index 1 reads entry 0.
        down_force_normal = GameStore.instance.down_force_per_levels[SceneManager.GetSceneAt(0).buildIndex - 1].normal;
        down_force_item = GameStore.instance.down_force_per_levels[SceneManager.GetSceneAt(0).buildIndex - 1].item;
    }

    void LateUpdate()
    {
        // Do this on Lateupdate so the checks that model the restart run after everything else
        // and are therefore correct. Otherwise Sometimes the car thinks its upside down when it is not.
        if (!race_car_controller.endKartRace)
        {
            ResetCar();
        }
    }

    // Update is called once per frame
    void FixedUpdate()
    {
		
        // Update the position of the models
        UpdateWheelModelPosition();

        //getting the velocity of the car
        CarSpeed();
        ApplyDownForce();

        // If the car has finished 
        if (finish_race)   
        {
            // frena automaticamente
            br.brakeTorque += break_force;
            bl.brakeTorque += break_force;
            // Returning here skips all keyboard input; because brake torque is added rather than
            // set, it grows by break_force every physics step after the finish.
            return;
        }

        // If the car is player controlled and using mouse and keyboard
        if (_is_user_control && windows_controls)   
        {
            // If is accelerating (as no brake is pressed)
            // Forward = "w" o flequa  ============ Backward = "s" 
            if (Input.GetAxis("Vertical") != 0 && !Input.GetKey(break_key_first) && !Input.GetKey(break_key_second))
            {
                fr.brakeTorque = 0;
                fl.brakeTorque = 0;

                br.brakeTorque = 0;
                bl.brakeTorque = 0;

                // Only the rear wheels get throttle, scaled by the axis: full reverse input with
                // acceleration 30 gives -30 torque.
                motor = Input.GetAxis("Vertical") * acceleration; 
                br.motorTorque = motor;
                bl.motorTorque = motor;
            }
            else if (Input.GetAxis("Vertical") == 0 && !Input.GetKey(break_key_first) && !Input.GetKey(break_key_second))
            {
                // No throttle and no brake key gives a light rear brake. When a brake key is held
                // neither branch runs, so motorTorque keeps its last value while the brake below
                // acts.
                br.brakeTorque = deceleration_force;
                bl.brakeTorque = deceleration_force;
                br.motorTorque = 0;
                bl.motorTorque = 0;
            }
            
            // Left => "a" or Right => "d" 
            if (Input.GetAxis("Horizontal") != 0)
            {
                steer = Input.GetAxis("Horizontal") * steer_angle;
                // Scales steering by speed through _stiffnessWheel: full input with steer_angle 30
                // gives 30 degrees at rest and about 15 degrees at 100 km/h.
                double vel_hyp = _stiffnessWheel[0] * speed * speed * speed + _stiffnessWheel[1] * speed * speed + _stiffnessWheel[2] * speed + _stiffnessWheel[3];
                fr.steerAngle = steer * (float)vel_hyp;
                fl.steerAngle = steer * (float)vel_hyp;

                if (car_camera)
                {
                    car_camera.sided_movment = Input.GetAxis("Horizontal");
                }

                // In multiplayer the steer animation goes through a network command, sent every
                // physics step while steering.
                if (UIManager.instance.SelectedMode != RaceMode.MultiPlayer)
                {
                    if (steer > 0)
                    {
                        animations_controller._steering_target = 1;
                    }
                    else
                    {
                        animations_controller._steering_target = -1;
                    }
                }
                else
                {
                    if (steer > 0)
                    {
                        network_player_controller.CmdPlaySteerAnimation(1);
                    }
                    else
                    {
                        network_player_controller.CmdPlaySteerAnimation(-1);
                    }
                }

            }
            else
            {
                fr.steerAngle = 0;
                fl.steerAngle = 0;

                if (car_camera)
                {
                    car_camera.sided_movment = 0;
                }

                if (UIManager.instance.SelectedMode != RaceMode.MultiPlayer)
                {
                    animations_controller._steering_target = 0;
                }
                else
                {
                    network_player_controller.CmdPlaySteerAnimation(0);
                }
                
            }

            // Handbrake or Brake  -> deberia llamarle freno 
            if (Input.GetKey(break_key_first) || Input.GetKey(break_key_second))
            {
                // frena
                br.brakeTorque = break_force;
                // A held brake key replaces any rear brake torque set earlier in this step;
                // releasing either key clears it.
                bl.brakeTorque = break_force;
            }
            else if (Input.GetKeyUp(break_key_first) || Input.GetKeyUp(break_key_second))
            {
                br.brakeTorque = 0;
                bl.brakeTorque = 0;
            }

            // Restart key
            if (Input.GetKey(KeyCode.R))
            {
                // A manual restart is allowed only when nearly stopped.
                if (car_rigidbody.velocity.sqrMagnitude < _minVelocityForRestart)
                {
                    // Single player restarts locally, while multiplayer asks the server through a
                    // command.
                    if (UIManager.instance.SelectedMode != RaceMode.MultiPlayer)
                    {
                        race_car_controller.RestartTransformCar();
                    }
                    else
                    {
                        network_player_controller.CmdRestartTransformCar();
                    }
                }
            }
        }
    }


    private void OnCollisionEnter()
    {
        // Any collision enables skid marks.
        if (!can_draw_skidmarks)
        {
            can_draw_skidmarks = true;
        }
    }

    private bool stayColliding = false;
    /// <summary>
    /// stayColliding is true while the kart touches a collider outside the Road layer; ResetCar
    /// uses it to let a slow user car count as stuck.
    /// </summary>
    private void OnCollisionStay(Collision other)
    {
        // if in road or outside
        stayColliding = !(other.collider.gameObject.layer == LayerMask.NameToLayer("Road")) ;
    }

    private void OnCollisionExit()
    {
        stayColliding = false;
    }

    // If the car is in an forbidden zone (outside the map)
    private void OnTriggerEnter(Collider other)
    {
        // Trigger roles are matched by exact GameObject name.
        if (other.gameObject.name == "no_force_trigger")
        {
            no_force_trigger = true;
        }

        if (other.gameObject.name == "reset_trigger")
        {
            // A reset trigger respawns the car at once, whatever its speed.
            race_car_controller.SendResetTransformCar();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.name == "no_force_trigger")
        {
            no_force_trigger = false;
        }
    }

    // Acceleration
    public void AccelerateCar(float ammount)
    {
        // Zero input leaves every torque as it was. Nonzero input releases all four brakes and
        // drives the rear wheels with ammount times acceleration.
        if (ammount != 0)
        {
            motor = ammount * acceleration;
            fr.brakeTorque = 0;
            fl.brakeTorque = 0;

            br.brakeTorque = 0;
            bl.brakeTorque = 0;
            br.motorTorque = motor;
            bl.motorTorque = motor;
        }
    }

    // Steer
    public void SteerCar(float ammount)
    {
        // Unlike the keyboard path there is no speed scaling: ammount 0.5 with steer_angle 30 sets
        // 15 degrees at any speed.
        if (ammount != 0)
        {
            steer = ammount * steer_angle;
            fr.steerAngle = steer;
            fl.steerAngle = steer;

            if (car_camera)
            {
                car_camera.sided_movment = ammount;
            }


            if (UIManager.instance.SelectedMode != RaceMode.MultiPlayer)
            {
                if (steer > 0)
                {
                    animations_controller._steering_target = 1;
                }
                else
                {
                    animations_controller._steering_target = -1;
                }
            }
            else
            {
                if (steer > 0)
                {
                    network_player_controller.CmdPlaySteerAnimation(1);
                }
                else
                {
                    network_player_controller.CmdPlaySteerAnimation(-1);
                }
            }
        }
        else
        {
            fr.steerAngle = 0;
            fl.steerAngle = 0;
            if (car_camera)
            {
                car_camera.sided_movment = 0;
            }

            if (UIManager.instance.SelectedMode != RaceMode.MultiPlayer)
            {
                animations_controller._steering_target = 0;
            }
            else
            {
                network_player_controller.CmdPlaySteerAnimation(0);
            }


        }
    }

    // Brake
    public void BreakCar(float ammount)
    {
        // Adds rather than sets, so repeated calls build up until AccelerateCar or the keyboard
        // path resets the rear brakes.
        br.brakeTorque += ammount;
        bl.brakeTorque += ammount;
    }

    public Rigidbody GetCarRigidbody()
    {
        return car_rigidbody;
    }

    //Updates the models of the wheels
    public void UpdateWheelModelPosition()
    {
        // wheel_position and wheel_rotation are scratch fields reused for each wheel, so each mesh
        // takes its collider's suspension and spin pose.
        br.GetWorldPose(out wheel_position, out wheel_rotation);
        br_model.position = wheel_position;
        br_model.rotation = wheel_rotation;

        bl.GetWorldPose(out wheel_position, out wheel_rotation);
        bl_model.position = wheel_position;
        bl_model.rotation = wheel_rotation;

        fr.GetWorldPose(out wheel_position, out wheel_rotation);
        fr_model.position = wheel_position;
        fr_model.rotation = wheel_rotation;

        fl.GetWorldPose(out wheel_position, out wheel_rotation);
        fl_model.position = wheel_position;
        fl_model.rotation = wheel_rotation;
    }

    // Shows current speed in hand
    void CarSpeed()
    {

        if (_is_user_control) //si el user lo está controlando
        {
            // For the player SteerHelper runs here, so off-road counts are fresh for the checks
            // below; AI cars get it from Move.
            SteerHelper(); //turning script
        }

        // m/s times 3.6 gives km/h, so 10 m/s reads 36.
        speed = car_rigidbody.velocity.magnitude * 3.6f; //sacar actuales speedGb.

        if (_actived_item_velocity)
        {
            // A boost overrides both coroutines: it stops them and writes the item limits directly
            // on every step.
            if (faded_out_side_road) // if came from a fade out road
            {
                faded_out_side_road = false;
                StopCoroutine("OutSideRoadFadeSpeed");
            }

            if (normalizing_speed)   // if normalizing the speed, then kill the rutine.
            {
                normalizing_speed = false;
                StopCoroutine("NormalizeSpeedAfterTurbo");
            }

            max_speed = _item_top_speed;
            acceleration = _item_top_acceleration;

            // Offline the trails are toggled locally, and online a command is sent; in both cases
            // this happens only when either trail's state differs.
            if (!LobbyManagerController.instance.isNetworkActive)
            {
                if (!turbo_trails_left.activeInHierarchy || !turbo_trails_right.activeInHierarchy)
                {
                    TurboTrails(true);
                }
            }
            else
            {
                if (!turbo_trails_left.activeInHierarchy || !turbo_trails_right.activeInHierarchy)
                {
                    network_player_controller.CmdTurboTrial(true);
                }
            }

            if (_out_side_road_hit)
            {
                if (_is_user_control)
                {
                    shake_element.shake = true;
                }
            }
            else
            {
                if (_is_user_control)
                {
                    shake_element.shake = false;
                }
            }

        }
        else
        {
            if (_out_side_road_hit)
            {
                // Off road, normalization is cancelled and the fade starts once; the flag prevents
                // a new coroutine on every step.
                if (!faded_out_side_road)
                {
                    StopCoroutine("NormalizeSpeedAfterTurbo");
                    normalizing_speed = false;

                    faded_out_side_road = true;
                    StartCoroutine("OutSideRoadFadeSpeed");
                }

                if (_is_user_control)
                {
                    shake_element.shake = true;
                }
            }
            else
            {
                if (faded_out_side_road) // if came from a fade out road
                {
                    faded_out_side_road = false;
                    StopCoroutine("OutSideRoadFadeSpeed");
                }

                // On the road without a boost, normalization starts once and its flag stays set
                // while it runs.
                if (!normalizing_speed)
                {
                    normalizing_speed = true;
                    StartCoroutine("NormalizeSpeedAfterTurbo");
                }

                if (_is_user_control)
                {
                    shake_element.shake = false;
                }

            }

            if (!LobbyManagerController.instance.isNetworkActive)
            {
                if (turbo_trails_left.activeInHierarchy || turbo_trails_right.activeInHierarchy)
                {
                    TurboTrails(false);
                }
            }
            else
            {
                if (turbo_trails_left.activeInHierarchy || turbo_trails_right.activeInHierarchy)
                {
                    network_player_controller.CmdTurboTrial(false);
                }
            }
        }

        // The clamp keeps the direction and rescales the speed to the limit: with max_speed 800
        // the velocity becomes about 222.2 m/s.
        if (speed > max_speed)
        {
            // Limit top speed
            car_rigidbody.velocity = (max_speed / 3.6f) * car_rigidbody.velocity.normalized;
        }

        // Needle angle is 80 - speed/300*160 degrees: 0 km/h gives 80, 150 gives 0 and 300 gives
        // -80, and higher speeds turn it further.
        if (UIManager.instance.SelectedMode == RaceMode.SinglePlayer)
        {
            UIManager.instance.sp_speedometer_hand.transform.rotation = Quaternion.Euler(0, 0, 80 - ((speed / 300f) * 160));
        }
        else if (UIManager.instance.SelectedMode == RaceMode.TimeTrial)
        {
            UIManager.instance.tt_speedometer_hand.transform.rotation = Quaternion.Euler(0, 0, 80 - ((speed / 300f) * 160));
        }
        else if (UIManager.instance.SelectedMode == RaceMode.MultiPlayer)
        {
            UIManager.instance.mp_speedometer_hand.transform.rotation = Quaternion.Euler(0, 0, 80 - ((speed / 300f) * 160));
        }
    }

    public void CalculateOutsideRoadCarStats()
    {
        // Each off-road wheel removes speed_loose of the initial value: 800 with 2 wheels and 0.05
        // gives 800 - 800*2*0.05 = 720, and all 4 wheels give 640.
        _out_side_road_top_speed = _initial_max_speed - ((_initial_max_speed * _out_side_road_wheels) * out_side_road_speed_loose);
        _out_side_road_acceleration = _initial_acceleration - ((_initial_acceleration * _out_side_road_wheels) * out_side_road_acceleration_loose);
    }

    public void ApplyDownForce()
    {

        // on_air holds the result of the previous step's wheel rays.
        if (on_air == false)
        {
            // The car is pushed into the ground with a force proportional to the car speed
            if (!_actived_item_velocity)
            {
                down_force_vector = Vector3.down * down_force_normal * speed;
            }
            else
            {
                down_force_vector = Vector3.down * down_force_item * speed;
            }
            // AddRelativeForce treats the vector as local, so the push follows the chassis's own
            // down axis, and it is zero at standstill.
            car_rigidbody.AddRelativeForce(down_force_vector);
        }

        // The ray-based push is skipped during a jump and inside no-force triggers.
        if (!car_jump && !no_force_trigger)
        {
            // Raycast down from all 4 wheels with no force
            // If any wheel cant touch the ground activate "on_air" and apply a greater pushing force
            wheels_raycast_direction = Vector3.down;
            wheels_raycast_direction.Normalize();

            // The ray runs from the kart's origin straight down with no length limit, and its
            // distance makes the push stronger the higher the kart is.
            int hitsNum = Physics.RaycastNonAlloc(transform.position, Vector3.down, transform_ray_hits, Mathf.Infinity);
            if (hitsNum != 0)
            {
                ground_distance = transform_ray_hits[0].distance;
            }

            // Example: mass 100, 36 km/h, 2 m of height, down_force_character 30 and
            // fixedDeltaTime 0.02 give 100*36*2*30*0.02 = 4320 N downward.
            down_force_vector = wheels_raycast_direction * car_rigidbody.mass * speed * ground_distance * down_force_character * Time.fixedDeltaTime;

            //If any wheel is off the ground
            if (Physics.RaycastNonAlloc(br_model.transform.position, wheels_raycast_direction, wheel_ray_hits, wheels_ground_offset) == 0)
            {
                on_air = true;
                car_rigidbody.AddForceAtPosition(down_force_vector, br.transform.position, ForceMode.Force);
            }
            else
            {
                on_air = false;
            }

            if (Physics.RaycastNonAlloc(bl_model.transform.position, wheels_raycast_direction, wheel_ray_hits, wheels_ground_offset) == 0)
            {
                on_air = true;
                car_rigidbody.AddForceAtPosition(down_force_vector, bl.transform.position, ForceMode.Force);
            }
            else
            {
                on_air = false;
            }

            if (Physics.RaycastNonAlloc(fr_model.transform.position, wheels_raycast_direction, wheel_ray_hits, wheels_ground_offset) == 0)
            {
                on_air = true;
                car_rigidbody.AddForceAtPosition(down_force_vector, fr.transform.position, ForceMode.Force);
            }
            else
            {
                on_air = false;
            }

            if (Physics.RaycastNonAlloc(fl_model.transform.position, wheels_raycast_direction, wheel_ray_hits, wheels_ground_offset) == 0)
            {
                on_air = true;
                car_rigidbody.AddForceAtPosition(down_force_vector, fl.transform.position, ForceMode.Force);
            }
            else
            {
                on_air = false;
            }
        }
    }

    public void TurboTrails(bool add)
    {
        if (add)
        {
            turbo_trails_left.SetActive(true);
            turbo_trails_right.SetActive(true);
        }
        else
        {
            turbo_trails_left.SetActive(false);
            turbo_trails_right.SetActive(false);
        }
    }

    /// <summary>
    /// Invoked by name from SteerHelper one second after a grounded wheel is found during a jump.
    /// </summary>
    private void RestartCarDownForce()
    {
        car_jump = false;
    }

    public void Move(float steering, float accel, float footbrake, float handbrake)
    {
        // Player cars ignore this entry point.
        if (_is_user_control)
        {
            return;
        }

        // After the finish, the inputs become no throttle, full footbrake and full handbrake.
        if (finish_race)
        {
            accel = 0;
            footbrake = -1;
            handbrake = 1;
        }

        _steering = steering = Mathf.Clamp(steering, -1, 1) ;
        _accel_input = accel = Mathf.Clamp(accel, 0, 1);
        // footbrake arrives in -1..0 and is flipped to 0..1: -1 becomes 1 and positive inputs
        // become 0.
        _brake_input = footbrake = -1 * Mathf.Clamp(footbrake, -1, 0);
        _handbrake = handbrake = Mathf.Clamp(handbrake, 0, 1);

        // With zero steering the front wheel angle keeps its previous value; only the animation is
        // reset.
        if (steering != 0)
        {
            // The angle is bounded by steer_angle times steer_stiffness: with 30 and 0.5 it is
            // capped at 15 degrees, and steering 0.4 gives 6.
            fr.steerAngle = Mathf.Clamp(steer_angle * steering * steer_stiffness, -steer_angle * steer_stiffness, steer_angle * steer_stiffness);
            fl.steerAngle = Mathf.Clamp(steer_angle * steering * steer_stiffness, -steer_angle * steer_stiffness, steer_angle * steer_stiffness);

            // Inputs within ±0.1 still turn the wheels but leave the animation centred.
            if (steering > 0.1f)
            {
                animations_controller._steering_target = 1;
            }
            else if(steering < -0.1f)
            {
                animations_controller._steering_target = -1;
            }
            else
            {
                animations_controller._steering_target = 0;
            }
        }
        else
        {
            animations_controller._steering_target = 0;
        }

        SteerHelper();
        // ApplyDrive puts full acceleration torque on all four wheels whatever accel is, and
        // reverses it when footbrake is positive.
        ApplyDrive(accel, footbrake);

        // The handbrake runs after ApplyDrive, so after the finish (footbrake 1, handbrake 1) the
        // wheels get reverse torque and brakes together.
        if (handbrake > 0)
        {
            br.brakeTorque = break_force * break_stiffness;
            bl.brakeTorque = break_force * break_stiffness;
            fr.brakeTorque = break_force * break_stiffness;
            fl.brakeTorque = break_force * break_stiffness;
        }


        // With no input at all the motors are cut and all wheels braked; with throttle alone the
        // brakes are released.
        if (accel == 0 && footbrake == 0 && handbrake == 0)
        {
            //Deacelerate, car deslize
            br.motorTorque = 0;
            bl.motorTorque = 0;
            fr.motorTorque = 0;
            fl.motorTorque = 0;

            br.brakeTorque = break_force * break_stiffness;
            bl.brakeTorque = break_force * break_stiffness;
            fr.brakeTorque = break_force * break_stiffness;
            fl.brakeTorque = break_force * break_stiffness;
        }
        else
        {
            if (footbrake == 0 && handbrake == 0)
            {
                br.brakeTorque = 0;
                bl.brakeTorque = 0;
                fr.brakeTorque = 0;
                fl.brakeTorque = 0;
            }
        }

    }

    /// <summary>
    /// Counts wheels on the outSideRoad layer, clears a jump one second after touchdown, and turns
    /// the velocity by _steer_helper of the yaw change since the last call.
    /// </summary>
    private void SteerHelper()
    {
        int layer_out_side_road = LayerMask.NameToLayer("outSideRoad");
        _out_side_road_hit = false;
        _out_side_road_wheels = 0;

        // Wheels are checked in the order br, bl, fr, fl.
        for (int i = 0; i < 4; i += 1)
        {
            switch (i)
            {
                case 0:
                    _current_wheel = br;
                    break;
                case 1:
                    _current_wheel = bl;
                    break;
                case 2:
                    _current_wheel = fr;
                    break;
                case 3:
                    _current_wheel = fl;
                    break;
            }

            // Go through every wheel to get the ckecked
            _current_wheel.GetGroundHit(out wheelhit);

            // An airborne wheel ends the whole call: later wheels go uncounted, the velocity is
            // not turned and _old_rotation keeps its old value.
            if (wheelhit.normal == Vector3.zero)
                return;  // wheels arent on the ground so dont realign the rigidbody velocity

            if (wheelhit.collider)
            {
                if (car_jump)
                {
                    if (!IsInvoking("RestartCarDownForce"))
                    {
                        Invoke("RestartCarDownForce", 1.0f);
                    }
                }

                // During a boost off-road wheels are not counted, so _out_side_road_hit stays
                // false.
                if (wheelhit.collider.gameObject.layer == layer_out_side_road && !_actived_item_velocity)
                {
                    _out_side_road_wheels += 1;
                }
            }
        }

        if (_out_side_road_wheels > 0)
        {
            _out_side_road_hit = true;
        }

        // this is needed to avoid gimbal lock problems that will make the car suddenly shift direction
        if (Mathf.Abs(_old_rotation - transform.eulerAngles.y) < 10f)
        {
            // Example: yaw grew 4 degrees since the last call with _steer_helper 0.5, so the
            // velocity turns 2 degrees. The 10-degree check also skips the wrap between 359 and 1
            // degrees, whose difference reads 358.
            Quaternion turnadjust = Quaternion.AngleAxis((transform.eulerAngles.y - _old_rotation) * _steer_helper, Vector3.up);
            car_rigidbody.velocity = turnadjust * car_rigidbody.velocity;
        }
        _old_rotation = transform.eulerAngles.y;
    }

    private void ApplyDrive(float accel, float footbrake)
    {
        br.motorTorque = acceleration;
        bl.motorTorque = acceleration;
        fr.motorTorque = acceleration;
        fl.motorTorque = acceleration;

        // A positive footbrake clears the brakes and drives all four wheels backward.
        if (footbrake > 0) // reverse
        { 
            br.brakeTorque = 0f;
            bl.brakeTorque = 0f;
            fr.brakeTorque = 0f;
            fl.brakeTorque = 0f;

            br.motorTorque = -acceleration;
            bl.motorTorque = -acceleration;
            fr.motorTorque = -acceleration;
            fl.motorTorque = -acceleration;
        }
    }

    /// <summary>
    /// Runs from LateUpdate until the race ends. Flipped means the kart's up axis is more than 85
    /// degrees from world up, with the dot below cos 85° ≈ 0.087. Stalled means below 3 km/h before
    /// finishing; an AI car needs nothing more, while a user car must also be touching a non-road
    /// collider.
    /// </summary>
    public void ResetCar()
    {
        //detects if car has to flipped (upside down condition)
        bool flipped = Vector3.Dot(Vector3.up, transform.up) < Mathf.Cos(Mathf.PI * (maxAngle / 180f) );
        //detects if non-playercar it's moving at all
        bool is_ia_stop_moving = (speed < _minVelocityForRestart) && !finish_race && (stayColliding || !_is_user_control);

        // User cars wait 3 seconds and AI cars 1.5; resetTime grows by frame time, because this
        // runs in LateUpdate.
        float restartDelay = (_is_user_control) ? _time_restart : _time_restart_ia;// is being controlled by user
        if (flipped || race_car_controller.restartIsNeeded() || is_ia_stop_moving)
        {
            // resetTime is cleared when the condition clears, so only one unbroken stall counts.
            resetTime += Time.deltaTime;
            if (resetTime > restartDelay)
            {
                // The counter restarts after a respawn, so a car that is still stuck waits the
                // full delay again.
                race_car_controller.RestartTransformCar();
                resetTime = 0f;
            }
        }
        else
        {
            resetTime = 0f;
        }
    }

    /// <summary>
    /// A second boost stops the first timer, so the old timer cannot clear the flag early, and the
    /// new duration starts in full: a 3 s boost renewed at 2 s ends at 5 s.
    /// </summary>
    public void IncreaseVelocityByTime(float timeIncreseVel)
    {
        if (_actived_item_velocity)
        {
            StopCoroutine(coroutine);
        }
        coroutine = IncreaseVelocity(timeIncreseVel);
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// Eases toward the off-road limits with t = fade * fixedDeltaTime, for example 3.5*0.02 =
    /// 0.07, closing 7% of the gap per pass. Targets are recomputed each pass because the off-road
    /// wheel count changes, and yield return true resumes on the next frame.
    /// </summary>
    IEnumerator OutSideRoadFadeSpeed()
    {
        while (faded_out_side_road)
        {
            CalculateOutsideRoadCarStats();
            max_speed = Mathf.Lerp(max_speed, _out_side_road_top_speed, out_side_road_fade_speed * Time.fixedDeltaTime);
            acceleration = Mathf.Lerp(acceleration, _out_side_road_acceleration, out_side_road_fade_acceleration * Time.fixedDeltaTime);
            yield return true;
        }
    }

    IEnumerator NormalizeSpeedAfterTurbo()
    {
        while (normalizing_speed)
        {
            // At most 2 above the baseline, or anywhere below it, the value snaps to the baseline.
            // So values lowered off road jump back at once, while boosted values ease down.
            if (max_speed < _initial_max_speed + 2f)
            {
                max_speed = _initial_max_speed;
            }
            else
            {
                max_speed = Mathf.Lerp(max_speed, _initial_max_speed, normalizing_speed_fade * Time.fixedDeltaTime);
            }

            if (acceleration < _initial_acceleration + 2f)
            {
                acceleration = _initial_acceleration;
            }
            else
            {
                acceleration = Mathf.Lerp(acceleration, _initial_acceleration, normalizing_speed_fade * Time.fixedDeltaTime);
            }

            // Once both values match, the coroutine asks to stop itself. normalizing_speed stays
            // true, so CarSpeed starts no new one until a boost or the off-road branch clears the
            // flag.
            if (max_speed == _initial_max_speed && acceleration == _initial_acceleration)
            {
                StopCoroutine("NormalizeSpeedAfterTurbo");
            }
            yield return true;
        }
    }

    /// <summary>
    /// The flag stays true for timeIncreseVel seconds of scaled time.
    /// </summary>
    IEnumerator IncreaseVelocity(float timeIncreseVel)
    {
        _actived_item_velocity = true;
        yield return new WaitForSeconds(timeIncreseVel);
        _actived_item_velocity = false;
    }
}

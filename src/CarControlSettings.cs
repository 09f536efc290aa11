using System;
using UnityEngine;

/// <summary>
/// Tuning values for one AI car. The same instance is handed to the steering behaviour, so edits
/// made in the inspector at runtime take effect on the next frame.
/// </summary>
[Serializable]
public class CarControlSettings
{
    /// <summary>
    /// When false, the car is told to stop every frame and no speed or steering logic runs.
    /// </summary>
    [SerializeField] public bool m_Driving;
    [SerializeField] public bool m_StopWhenTargetReached;
    /// <summary>
    /// Chooses how DecideShouldSlowingDown lowers the desired speed below max_speed.
    /// </summary>
    public enum BrakeCondition
    {
        NeverBrake, // the car simply accelerates at full throttle all the time.
        TargetDirectionDifference, // the car will brake according to the upcoming change in direction of the target. Useful for route-based AI, slowing for corners.
        TargetDistance, // the car will brake as it approaches its target, regardless of direction.
    }
   

    /// <summary>
    /// Ray lengths are in world units and angles are in degrees around the car's up axis. All rays
    /// start at the car's front ray point.
    /// </summary>
    public RayCastSettings rayCastSettings;
    [Serializable]
    public class RayCastSettings{
        /// <summary>
        /// Length of the two lateral rays, which sit at plus and minus angleLateralRayDistance.
        /// </summary>
        public int LateralRayDistance=7;
        /// <summary>
        /// Yaw of the single front ray. When it is 0 the ray points straight ahead.
        /// </summary>
        public int anglefrontRayDistance;
        public int frontRayDistance=20;
        public int frontSideRayDistance=15;
        public int sideRayDistance=4;
        public int angleLateralRayDistance=20;
        public int anglefrontSideRayDistance=12;
    }

    /// <summary>
    /// Desired speed at full caution is max_speed times this value. For example, 100 * 0.05 gives
    /// 5.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    public float m_CautiousSpeedFactor = 0.05f; // percentage of max speed to use when being maximally cautious

    /// <summary>
    /// A corner angle or spin angle at or above this value gives full caution. Smaller angles scale
    /// linearly from 0.
    /// </summary>
    [SerializeField]
    [Range(0, 360)]
    public float m_CautiousMaxAngle = 50f; // angle of approaching corner to treat as warranting maximum caution

    /// <summary>
    /// Distance-based caution grows linearly from 0 at this distance to 1 at the target.
    /// </summary>
    [SerializeField] public float m_CautiousMaxDistance = 100f; // distance at which distance-based cautiousness begins

    /// <summary>
    /// Angular velocity in rad/s times this value is treated as an angle in degrees. For example, 1
    /// rad/s * 30 counts as a 30 degree corner.
    /// </summary>
    [SerializeField] public float m_CautiousAngularVelocityFactor = 30f; // how cautious the AI should be when considering its own current angular velocity (i.e. easing off acceleration if spinning!)

    /// <summary>
    /// Degrees of bearing to the target are multiplied by this and clamped to -1..1. At 0.05, a
    /// bearing of 20 degrees or more gives full lock.
    /// </summary>
    [SerializeField] public float m_SteerSensitivity = 0.05f; // how sensitively the AI uses steering input to turn to face the desired direction

    [SerializeField] public float m_SteerAvoidSensitivity = 0.05f; // how sensitively the AI uses steering input to avoid obstacle



    /// <summary>
    /// Used when the desired speed is above the current speed. accel = (desired - current) * this,
    /// clamped to -1..1.
    /// </summary>
    [SerializeField] public float m_AccelSensitivity = 0.04f; // How sensitively the AI uses the accelerator to reach the current desired speed
    /// <summary>
    /// Used instead of m_AccelSensitivity when the car must slow down. At 1, a 1 unit speed gap
    /// already gives full brake.
    /// </summary>
    [SerializeField] public float m_BrakeSensitivity = 1f; // How sensitively the AI uses the brake to reach the current desired speed
    [SerializeField] public float m_LateralWanderDistance = 3f; // how far the car will wander laterally towards its target
    [SerializeField] public float m_LateralWanderSpeed = 0.1f; // how fast the lateral wandering will fluctuate

    [SerializeField]
    [Range(0, 1)]
    public float
        m_AccelWanderAmount = 0.1f; // how much the cars acceleration will wander

    [SerializeField]
    public float
        m_AccelWanderSpeed = 0.1f; // how fast the cars acceleration wandering will fluctuate

    /// <summary>
    /// Default is TargetDistance, so the car eases off as it nears each target.
    /// </summary>
    [SerializeField] public BrakeCondition m_BrakeCondition = BrakeCondition.TargetDistance; // what should the AI consider when accelerating/braking?
    [SerializeField] public float m_ReachTargetThreshold = 2; // proximity to target to consider we 'reached' it, and stop driving.

    //RACE CAR
    [SerializeField] public float m_CloseDistanceWayPoint = 5f; // distance that the AI car is from the waypoint to start following the next one;

    /// <summary>
    /// Upper clamp for the avoidance angle. Ray avoidance offsets are fractions of this value (3/4
    /// for front and front-side, 1/2 for lateral).
    /// </summary>
    [SerializeField] public float m_MaxAngleTurn = 80; //Steering wheel stops turning 
    /// <summary>
    /// Lower clamp for the avoidance angle. RotateOnTimeWheelsFront scales negative angles by
    /// m_MaxAngleTurn, not by this value.
    /// </summary>
    [SerializeField] public float m_MinAngleTurn = -80; //Steering wheel stops turning 
}

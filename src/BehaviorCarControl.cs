/*
 * Casts up to five rays from a front point on the car, one straight ahead, two front-side and two
 * lateral, and records each hit as a RayCastInfo. It then picks the nearest hit and uses its ray
 * kind, its distance, the road complexity and whether it is a slower car to choose an avoidance
 * bearing and whether to brake. DrawingRays is the entry point: it resets the per-frame state,
 * fills the three hit lists and calls CalculateDirSteer only when something was hit.
 * CalculateDirSteer passes the nearest hit to DecideSteerAndVelocity, which may call
 * ChanceSteerAngle. Results stay in shared protected fields (obstacleAngle, flagAvoidObstacle,
 * handBrake, slowDownHandBrake) for subclasses to read. Init must run first, because it sets the
 * transform, components, settings and layer mask the rays depend on.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for AI products; it only exposes the transform that they act on.
/// </summary>
public abstract class AbstractBehaviorAIProducts
{
    /// <summary>
    /// Car root transform, assigned in Init; rays, local-space conversions and component lookups
    /// all go through it.
    /// </summary>
    public Transform m_Transform { get; protected set; }
}

/// <summary>
/// Obstacle sensing and avoidance shared by all AI difficulty behaviours; subclasses supply the
/// slowing-down and movement logic through the two abstract methods.
/// </summary>
public abstract class BehaviorCarControl : AbstractBehaviorAIProducts
{
    /// <summary>
    /// Fetched from the car transform in Init, so it is null if that object has no Rigidbody.
    /// </summary>
    public Rigidbody m_Rigidbody { get; protected set; }
    /// <summary>
    /// Supplies CurrentSpeed, the ray origin point and the hand-brake speed reference used
    /// throughout the avoidance logic.
    /// </summary>
    public CarControllerBA m_CarController { get; protected set; }
    public RaceCarController m_RaceCarController { get; protected set; }

    public CarControlSettings m_controlSetting { get; set; }

    /// <summary>
    /// Set once in Init to a value in [0, 100).
    /// </summary>
    protected float m_RandomPerlin;
    protected float m_AvoidOtherCarTime;
    protected float desiredSpeed;

    /// <summary>
    /// End of the one-second steering window that InitTimeRotateWheelFront opens.
    /// </summary>
    protected float m_CarRotateTime;
    /// <summary>
    /// Start of that window, equal to Time.time when it was opened.
    /// </summary>
    protected float m_InitTimeRotate;
    protected float m_LastCurrentAngle;
    /// <summary>
    /// Bearing in degrees of the chosen obstacle in car-local space, plus its avoidance offset;
    /// written only by ChanceSteerAngle and keeps its last value when no new steer is decided.
    /// </summary>
    protected float obstacleAngle = 0;

    protected float oldObstacleAngle = 0;
    protected float currentAngle = 0;
    /// <summary>
    /// Counts the rays that hit in the current DrawingRays call (0 to 5). DecideSteerAndVelocity
    /// sets it back to 0 when a hit should be ignored, which tells readers to steer toward the
    /// target instead of avoiding.
    /// </summary>
    protected float flagAvoidObstacle = 0;

    protected float shorterPointDistance;
    /// <summary>
    /// Set only for non-car obstacles that call for braking; reset on every DrawingRays and
    /// DecideSteerAndVelocity call.
    /// </summary>
    protected bool slowDownHandBrake;

    /// <summary>
    /// Set only when the obstacle is a car moving at under half this car's speed.
    /// </summary>
    protected bool handBrake;
    private float currentAngleRotation = 0;

    /// <summary>
    /// Hits from the negative-angle front-side and lateral rays, recreated on each DrawingRays
    /// call.
    /// </summary>
    private List<RayCastInfo> infRightRay;

    /// <summary>
    /// Hits from the positive-angle front-side and lateral rays, recreated on each DrawingRays
    /// call.
    /// </summary>
    private List<RayCastInfo> infLeftRay;

    /// <summary>
    /// Holds at most the single front-ray hit.
    /// </summary>
    private List<RayCastInfo> infFrontRay;

    /// <summary>
    /// Read from the RaceManager singleton in Init. The Impassable value makes the car steer and
    /// brake for hits that would otherwise be ignored.
    /// </summary>
    protected RoadComplexity roadComplexity;
    /// <summary>
    /// Added to the y of the ray origin, so all five rays can be raised or lowered together.
    /// </summary>
    protected float RayPointPositionAxisY;

    /// <summary>
    /// One ray hit, with everything DecideSteerAndVelocity needs to choose a reaction.
    /// </summary>
    public struct RayCastInfo
    {
        /// <summary>
        /// Hit distance from the ray origin; the smallest one across all lists wins in
        /// CalculateDirSteer.
        /// </summary>
        public float distance;
        /// <summary>
        /// Extra degrees added to the obstacle bearing. It is largest at zero distance and falls
        /// linearly to 0 at the ray's full length.
        /// </summary>
        public float avoidSenstivity;
        public Vector3 positionObstacle;
        /// <summary>
        /// For a recorded hit, exactly one of nearObstacle and closeObstacle is true; close means
        /// the hit lies within five sixths of the ray length.
        /// </summary>
        public bool nearObstacle;
        public bool closeObstacle;
        public TypeRayCast typeRayCast;
        public SideRay sideRay;
        /// <summary>
        /// True when the hit object has a CarControllerBA; the avoidance then depends on that car's
        /// speed compared with this car's.
        /// </summary>
        public bool isCar;
        /// <summary>
        /// Speed of the hit car, or 0 for any other obstacle.
        /// </summary>
        public float velocityObject;
    }

    /// <summary>
    /// Which ray produced a hit; it selects the branch in DecideSteerAndVelocity.
    /// </summary>
    public enum  TypeRayCast{
        LateralRayCast,FrontSideRayCast,FrontRayCast,None
    }
    /// <summary>
    /// Which list a hit came from. A change of nearest side restarts the steering window.
    /// </summary>
    public enum SideRay{
        LeftRay,RightRay,None
    }

    
    /// <summary>
    /// Must be called before any other method, since it caches the components, settings, road
    /// complexity and ray mask.
    /// </summary>
    public void Init(Transform transformCarAI, CarControlSettings controlSettings)
    {
        roadComplexity = Singleton<RaceManager>.Instance.roadComplexity;
        
       // The rays hit every layer except Road, outSideRoad and BoxItem, so the track surface and
       // item boxes never count as obstacles.
       ignorelayerMask = ~(1<<LayerMask.NameToLayer("Road") | 1 << LayerMask.NameToLayer("outSideRoad") | 1 << LayerMask.NameToLayer("BoxItem"));
       m_CarController = transformCarAI.GetComponent<CarControllerBA>();
        m_RaceCarController = transformCarAI.GetComponent<RaceCarController>();
        m_Rigidbody = transformCarAI.GetComponent<Rigidbody>();

       
        m_controlSetting = controlSettings;
        m_Transform = transformCarAI;

        // Gives each car a different value in [0, 100).
        m_RandomPerlin = Random.value * 100;

    }

    protected Transform m_Target;
    protected Vector3 m_PositionTarget;

    protected Vector3 localObstacle = Vector3.zero;
    protected Vector3 lastTargetPos = Vector3.zero;
    SideRay lastSideRayInpact = SideRay.None;
    protected Vector3 fwdTransform = Vector3.zero;

    /// <summary>
    /// Turns the nearest hit into actions. It may set obstacleAngle through ChanceSteerAngle, set
    /// one of the two brake flags, or clear flagAvoidObstacle so the hit is ignored. Cars are only
    /// avoided when they are much slower than this one.
    /// </summary>
    private void DecideSteerAndVelocity(RayCastInfo chooseeRayCast, bool speedSlow, Vector3 positionObstacle, float avoidSenstivity)
    {
        // Both flags are cleared first, so a brake from an earlier decision never carries over.
        slowDownHandBrake = false;
        handBrake = false;
        
        
        bool changeAngle = false;
        bool handbrake = false;

        switch (chooseeRayCast.typeRayCast)
        {
            // On Impassable roads, a lateral hit at speed triggers steering and braking. When
            // slow, nothing changes, so flagAvoidObstacle stays set and obstacleAngle keeps its
            // old value.
            case TypeRayCast.LateralRayCast:
                if (roadComplexity == RoadComplexity.Impassable)
                {
                    if (!speedSlow)
                    {
                        changeAngle = true;
                        handbrake = true;
                    }
                }
                else //easy or normal
                {
                    // On other road complexities, lateral hits are ignored and the car steers for
                    // its target.
                    flagAvoidObstacle = 0;
                }
                break;
            case TypeRayCast.FrontSideRayCast:
                // A far (near-band) front-side hit only matters on Impassable roads; otherwise it
                // is ignored and the method returns before the car checks.
                if (!chooseeRayCast.closeObstacle)
                {
                    if (roadComplexity == RoadComplexity.Impassable)
                    {
                        changeAngle = true;
                        handbrake = true;
                        break;
                    }
                    flagAvoidObstacle = 0;
                    return;
                }
                
                // A close hit always steers away; the brake is added only when the car is not
                // slow.
                changeAngle = true;
                if (!speedSlow)
                {
                    handbrake = true;
                }
               
                break;
            case TypeRayCast.FrontRayCast:
                // Same rules as the front-side case, applied to the straight-ahead ray.
                if (!chooseeRayCast.closeObstacle)
                {
                    if (roadComplexity == RoadComplexity.Impassable)
                    {
                        changeAngle = true;
                        handbrake = true;
                        break;
                    }
                    flagAvoidObstacle = 0;
                    return;
                }
                
                changeAngle = true;
                if (!speedSlow)
                {
                    handbrake = true;
                }
                break;
            case TypeRayCast.None:
            default:
                
                break;
        }

       

        // Example: at CurrentSpeed 100, the car steers around a hit car moving below 60 and also
        // hand-brakes when that car moves below 50.
        if (chooseeRayCast.isCar)
        {
            if (changeAngle)
            {
                if (chooseeRayCast.velocityObject < 0.6 * m_CarController.CurrentSpeed)
                {
                    ChanceSteerAngle(positionObstacle, avoidSenstivity);
                }
            }

            if (handbrake)
            {
                if (chooseeRayCast.velocityObject < 0.5f * m_CarController.CurrentSpeed)
                {
                    handBrake = true;
                }
            }
        }
        else
        {
            // Static obstacles are always steered around when needed, and their brake request goes
            // to slowDownHandBrake rather than handBrake.
            if (changeAngle)
            {
                ChanceSteerAngle(positionObstacle, avoidSenstivity);
            }

            if (handbrake)
            {
                slowDownHandBrake = true;
            }
        }
    }

    /// <summary>
    /// Implemented by each difficulty to set the target and desiredSpeed before movement.
    /// </summary>
    public abstract void DecideShouldSlowingDown();


    /// <summary>
    /// Implemented by each difficulty to turn desiredSpeed and the avoidance state into controller
    /// input.
    /// </summary>
    public abstract void MovementBehaviorCar();


    
        

    /// <summary>
    /// Finds the nearest hit across the three lists and forwards it. Because the lists are scanned
    /// front, right, left with &lt;=, a tie goes to the list scanned last. Example: a front hit and
    /// a left hit both at 4 resolve to the left hit.
    /// </summary>
    private void CalculateDirSteer(List<RayCastInfo> infLeftRay, List<RayCastInfo> infRightRay, List<RayCastInfo> infFrontRay)
    {
        Vector3 temp_pos=Vector3.zero;
        float temp_avoidSenstivity = 0;
        int maxNumRayLeft = infLeftRay.Count;
        int maxNumRayRight = infRightRay.Count;
        int maxNumRayFront = infFrontRay.Count;
        RayCastInfo closest_ray_cast;
        closest_ray_cast = new RayCastInfo();

        // Starting from MaxValue makes the first hit in any list win the first comparison.
        closest_ray_cast.distance = float.MaxValue;
        for (int i = 0; i < maxNumRayFront; i++)
        {
           
            if (infFrontRay[i].distance <= closest_ray_cast.distance)
            {
                temp_pos = infFrontRay[i].positionObstacle;
                temp_avoidSenstivity = infFrontRay[i].avoidSenstivity;
                closest_ray_cast = infFrontRay[i];

            }
        }
        
        for (int i = 0; i < maxNumRayRight; i++)
        {
           
            if (infRightRay[i].distance <= closest_ray_cast.distance)
            {
                temp_pos = infRightRay[i].positionObstacle;
                temp_avoidSenstivity = infRightRay[i].avoidSenstivity;
                closest_ray_cast = infRightRay[i];
            }

       

        }

        for (int i = 0; i < maxNumRayLeft; i++)
        {
           
            if (infLeftRay[i].distance <= closest_ray_cast.distance)
            {
                temp_pos = infLeftRay[i].positionObstacle;
                temp_avoidSenstivity = infLeftRay[i].avoidSenstivity;
                closest_ray_cast = infLeftRay[i];
            }
          

        }
        

        
        bool speedSlow;

        // Lerp clamps its factor, so speedLerp is CurrentSpeed / _highspeedHandBrake limited to
        // [0, 1]. Example: with 15 / 40 = 0.375, the car counts as slow.
        float speedLerp = Mathf.Lerp(0, 1, m_CarController.CurrentSpeed / m_CarController._highspeedHandBrake);
        if (speedLerp < 0.5f)
        {
            speedSlow = true;
        }
        else
        {
            speedSlow = false;

        }

        // A switch to a different nearest side restarts the one-second steering window;
        // lastSideRayInpact remembers the side until nothing is hit.
        if (closest_ray_cast.sideRay != lastSideRayInpact)
        {
           InitTimeRotateWheelFront();
           lastSideRayInpact = closest_ray_cast.sideRay;
        }
        
        DecideSteerAndVelocity(closest_ray_cast,speedSlow,temp_pos,temp_avoidSenstivity);

    }

    float half_DistanceRay;
    float closeThreshold_DistanceRay;

    public LayerMask ignorelayerMask;

    /// <summary>
    /// Per-frame sensing. It draws the full rays in white, casts each one, redraws hits in red, and
    /// stores each hit in its list before deciding on avoidance.
    /// </summary>
    public void DrawingRays()
    {
       
        //Direccionalidad de los rayos
        Vector3 fwd = m_Transform.TransformDirection(new Vector3(0, 0, 1));

        RaycastHit hitRay;

        //Instanciar 5 rayos para detectar obstaculo
        var point_front_ray_cast_B = m_CarController._point_front_ray_cast.position;
        // Ray origin: the controller's front ray point, raised by RayPointPositionAxisY.
        var start = new Vector3(point_front_ray_cast_B.x, point_front_ray_cast_B.y + RayPointPositionAxisY, point_front_ray_cast_B.z);

        //Lateral
        Debug.DrawRay(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.angleLateralRayDistance, m_Transform.up * 150) * fwd * m_controlSetting.rayCastSettings.LateralRayDistance, Color.white);
        Debug.DrawRay(start, Quaternion.AngleAxis(-1 * m_controlSetting.rayCastSettings.angleLateralRayDistance, m_Transform.up * 150) * fwd * m_controlSetting.rayCastSettings.LateralRayDistance, Color.white);

        //FrontSide
       
        Debug.DrawRay(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.anglefrontSideRayDistance, m_Transform.up * 150) * fwd * m_controlSetting.rayCastSettings.frontSideRayDistance, Color.white);
        Debug.DrawRay(start, Quaternion.AngleAxis(-1 * m_controlSetting.rayCastSettings.anglefrontSideRayDistance, m_Transform.up * 150) * fwd * m_controlSetting.rayCastSettings.frontSideRayDistance, Color.white);

        //Front
        Debug.DrawRay(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.anglefrontRayDistance, m_Transform.up * 150) * fwd * m_controlSetting.rayCastSettings.frontRayDistance, Color.white);

        // The counter, lists and slow-down flag are reset before casting, so results always
        // reflect only this call.
        flagAvoidObstacle = 0;
        infLeftRay = new List<RayCastInfo>();
        infRightRay = new List<RayCastInfo>();
        infFrontRay = new List<RayCastInfo>();
       
        slowDownHandBrake = false;


        // The front ray leaves at anglefrontRayDistance. Its offset runs from -3/4 of
        // m_MaxAngleTurn down to 0. Example: max 80, length 20, hit at 5 gives -60 + 60 × 0.25 =
        // -45.
        if (Physics.Raycast(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.anglefrontRayDistance, m_Transform.up) * fwd, out hitRay, m_controlSetting.rayCastSettings.frontRayDistance, ignorelayerMask))
        {
            Debug.DrawRay(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.anglefrontRayDistance, m_Transform.up) * fwd * m_controlSetting.rayCastSettings.frontRayDistance, Color.red);
            flagAvoidObstacle++;
            RayCastInfo frontInfo = new RayCastInfo();
            frontInfo.distance = hitRay.distance;
            frontInfo.avoidSenstivity = Mathf.Lerp(-1 * m_controlSetting.m_MaxAngleTurn  * 3 / 4, 0, hitRay.distance / m_controlSetting.rayCastSettings.frontRayDistance);
            frontInfo.positionObstacle = hitRay.point;
            frontInfo.nearObstacle = false;
            frontInfo.closeObstacle = false;
            frontInfo.typeRayCast = TypeRayCast.FrontRayCast; 
            // The front hit is tagged as LeftRay, so a front hit and a left hit count as the same
            // side for the window restart.
            frontInfo.sideRay = SideRay.LeftRay;
            half_DistanceRay = m_controlSetting.rayCastSettings.frontRayDistance / 2;
            // Threshold is L/3 + L/2 = 5L/6. Example: for L = 20 it is about 16.7, so a hit at 17
            // is near and a hit at 10 is close.
            closeThreshold_DistanceRay = m_controlSetting.rayCastSettings.frontRayDistance / 3+ half_DistanceRay;
            if (hitRay.distance > closeThreshold_DistanceRay)
            {
                frontInfo.nearObstacle = true;
            }
            else
            {
                frontInfo.closeObstacle = true;
            }
            // Whether the hit object has a CarControllerBA decides between the car rules and the
            // static-obstacle rules.
            CarControllerBA tempCar = hitRay.transform.GetComponent<CarControllerBA>();
            if (tempCar != null)
            {
                frontInfo.isCar = true;
                frontInfo.velocityObject = tempCar.CurrentSpeed;
            }
            else
            {
                frontInfo.isCar = false;
                frontInfo.velocityObject = 0;
            }
            infFrontRay.Add(frontInfo);
        }

        // Positive-angle front-side ray, stored in infLeftRay with a negative offset of up to 3/4
        // of m_MaxAngleTurn.
        if (Physics.Raycast(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.anglefrontSideRayDistance, m_Transform.up) * fwd, out hitRay, m_controlSetting.rayCastSettings.frontSideRayDistance, ignorelayerMask))
           {
            Debug.DrawRay(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.anglefrontSideRayDistance, m_Transform.up) * fwd * m_controlSetting.rayCastSettings.frontSideRayDistance, Color.red);
            flagAvoidObstacle++;
            RayCastInfo frontSideLeftInfo = new RayCastInfo();
            frontSideLeftInfo.distance = hitRay.distance;
            frontSideLeftInfo.avoidSenstivity = Mathf.Lerp(-1 * m_controlSetting.m_MaxAngleTurn * 3 / 4, 0, hitRay.distance / m_controlSetting.rayCastSettings.frontSideRayDistance);
            frontSideLeftInfo.positionObstacle = hitRay.point;
            frontSideLeftInfo.nearObstacle = false;
            frontSideLeftInfo.closeObstacle = false;
            frontSideLeftInfo.typeRayCast = TypeRayCast.FrontSideRayCast;
            frontSideLeftInfo.sideRay = SideRay.LeftRay;
            half_DistanceRay = m_controlSetting.rayCastSettings.frontSideRayDistance / 2;
            closeThreshold_DistanceRay = m_controlSetting.rayCastSettings.frontSideRayDistance / 3 + half_DistanceRay;
            if (hitRay.distance > closeThreshold_DistanceRay)
            {
                frontSideLeftInfo.nearObstacle = true;
            }
            else
            {
                frontSideLeftInfo.closeObstacle = true;
            }
            CarControllerBA tempCar = hitRay.transform.GetComponent<CarControllerBA>();
            if (tempCar != null)
            {
                frontSideLeftInfo.velocityObject = tempCar.CurrentSpeed;
                frontSideLeftInfo.isCar = true;
            }
            else
            {
                frontSideLeftInfo.isCar = false;
                frontSideLeftInfo.velocityObject = 0;
            }
            infLeftRay.Add(frontSideLeftInfo);
        }
        // Negative-angle front-side ray, stored in infRightRay with the mirrored, positive offset.
        if (Physics.Raycast(start, Quaternion.AngleAxis(-1 * m_controlSetting.rayCastSettings.anglefrontSideRayDistance, m_Transform.up) * fwd, out hitRay, m_controlSetting.rayCastSettings.frontSideRayDistance, ignorelayerMask))
        {
            Debug.DrawRay(start, Quaternion.AngleAxis(-1 * m_controlSetting.rayCastSettings.anglefrontSideRayDistance, m_Transform.up) * fwd * m_controlSetting.rayCastSettings.frontSideRayDistance, Color.red);
            flagAvoidObstacle++;
            RayCastInfo frontSideRightInfo = new RayCastInfo();
            frontSideRightInfo.distance = hitRay.distance;
            frontSideRightInfo.avoidSenstivity = Mathf.Lerp(m_controlSetting.m_MaxAngleTurn * 3 / 4, 0, hitRay.distance / m_controlSetting.rayCastSettings.frontSideRayDistance);
            frontSideRightInfo.positionObstacle = hitRay.point;
            frontSideRightInfo.nearObstacle = false;
            frontSideRightInfo.closeObstacle = false;
            frontSideRightInfo.typeRayCast = TypeRayCast.FrontSideRayCast;
            frontSideRightInfo.sideRay = SideRay.RightRay; 
            half_DistanceRay = m_controlSetting.rayCastSettings.frontSideRayDistance / 2;
            closeThreshold_DistanceRay = m_controlSetting.rayCastSettings.frontSideRayDistance / 3 + half_DistanceRay;
            if (hitRay.distance > closeThreshold_DistanceRay)
            {
                frontSideRightInfo.nearObstacle = true;
            }
            else
            {
                frontSideRightInfo.closeObstacle = true;
            }
            CarControllerBA tempCar = hitRay.transform.GetComponent<CarControllerBA>();
            if (tempCar != null)
            {
                frontSideRightInfo.isCar = true;
                frontSideRightInfo.velocityObject = tempCar.CurrentSpeed;
            }
            else
            {
                frontSideRightInfo.isCar = false;
                frontSideRightInfo.velocityObject = 0;
            }
            infRightRay.Add(frontSideRightInfo);
        }

        
        // Positive-angle lateral ray. Its offset peaks at only half of m_MaxAngleTurn. Example:
        // max 80, length 7, hit at 3.5 gives -40 + 40 × 0.5 = -20.
        if (Physics.Raycast(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.angleLateralRayDistance, m_Transform.up) * fwd, out hitRay, m_controlSetting.rayCastSettings.LateralRayDistance, ignorelayerMask))
        {
            Debug.DrawRay(start, Quaternion.AngleAxis(m_controlSetting.rayCastSettings.angleLateralRayDistance, m_Transform.up) * fwd * m_controlSetting.rayCastSettings.LateralRayDistance, Color.red);
            flagAvoidObstacle++;
            RayCastInfo lateralLeftInfo = new RayCastInfo();

            lateralLeftInfo.distance = hitRay.distance;
            lateralLeftInfo.avoidSenstivity = Mathf.Lerp(-1 * m_controlSetting.m_MaxAngleTurn * 1 / 2, 0, hitRay.distance / m_controlSetting.rayCastSettings.LateralRayDistance);
            lateralLeftInfo.positionObstacle = hitRay.point;
            lateralLeftInfo.nearObstacle = false;
            lateralLeftInfo.closeObstacle = false;
            lateralLeftInfo.typeRayCast = TypeRayCast.LateralRayCast;
            lateralLeftInfo.sideRay = SideRay.LeftRay; 
            half_DistanceRay = m_controlSetting.rayCastSettings.LateralRayDistance / 2;
            closeThreshold_DistanceRay = m_controlSetting.rayCastSettings.LateralRayDistance / 3 + half_DistanceRay;
            if (hitRay.distance > closeThreshold_DistanceRay)
            {
                lateralLeftInfo.nearObstacle = true;
            }
            else
            {
                lateralLeftInfo.closeObstacle = true;
            }
            CarControllerBA tempCar = null;
            if (hitRay.transform.GetComponent<CarControllerBA>())
            {

                tempCar = hitRay.transform.GetComponent<CarControllerBA>();
            }
            
            if (tempCar != null)
            {
                lateralLeftInfo.isCar = true;
                lateralLeftInfo.velocityObject = tempCar.CurrentSpeed;
            }
            else
            {
                lateralLeftInfo.isCar = false;
                lateralLeftInfo.velocityObject = 0;
            }
            infLeftRay.Add(lateralLeftInfo);
        }
        // Negative-angle lateral ray, mirrored and stored in infRightRay.
        if (Physics.Raycast(start, Quaternion.AngleAxis(-1 * m_controlSetting.rayCastSettings.angleLateralRayDistance, m_Transform.up) * fwd, out hitRay,m_controlSetting.rayCastSettings.LateralRayDistance, ignorelayerMask)) 
        {     
            Debug.DrawRay(start, Quaternion.AngleAxis(-1 * m_controlSetting.rayCastSettings.angleLateralRayDistance, m_Transform.up) * fwd * m_controlSetting.rayCastSettings.LateralRayDistance, Color.red);
            flagAvoidObstacle++;
            RayCastInfo lateralRightInfo = new RayCastInfo();
            lateralRightInfo.distance = hitRay.distance;
            lateralRightInfo.avoidSenstivity = Mathf.Lerp(m_controlSetting.m_MaxAngleTurn * 1 / 2, 0, hitRay.distance / m_controlSetting.rayCastSettings.LateralRayDistance);
            lateralRightInfo.positionObstacle = hitRay.point;
            lateralRightInfo.nearObstacle = false;
            lateralRightInfo.closeObstacle = false;
            lateralRightInfo.typeRayCast = TypeRayCast.LateralRayCast; 
            lateralRightInfo.sideRay = SideRay.RightRay;
            half_DistanceRay = m_controlSetting.rayCastSettings.LateralRayDistance / 2;
            closeThreshold_DistanceRay = m_controlSetting.rayCastSettings.LateralRayDistance / 3 + half_DistanceRay;
            if (hitRay.distance > closeThreshold_DistanceRay)
            {
                lateralRightInfo.nearObstacle = true;
            }
            else
            {
                lateralRightInfo.closeObstacle = true;
            }
            CarControllerBA tempCar = hitRay.transform.GetComponent<CarControllerBA>();
            if (tempCar != null)
            {
                lateralRightInfo.isCar = true;
                lateralRightInfo.velocityObject = tempCar.CurrentSpeed;
            }
            else
            {
                lateralRightInfo.isCar = false;
                lateralRightInfo.velocityObject = 0;
            }
            infRightRay.Add(lateralRightInfo);
        }

        // Avoidance runs only when at least one ray hit. Otherwise the side memory and handBrake
        // are cleared, so the next hit always restarts the steering window.
        if (flagAvoidObstacle != 0)
        {
            CalculateDirSteer(infLeftRay, infRightRay, infFrontRay);
    }
            else
        {
           
            lastSideRayInpact = SideRay.None;
            handBrake = false;
        }
    }

    /// <summary>
    /// Converts the obstacle to car-local space and takes atan2(x, z) in degrees: 0 is straight
    /// ahead and positive is toward local +x. Example: local (1, 0, 1) gives 45, and an addAngle of
    /// -45 brings obstacleAngle to 0.
    /// </summary>
    void ChanceSteerAngle(Vector3 pos_WorldSpace, float addAngle = 0)
    {
        localObstacle = m_Transform.InverseTransformPoint(pos_WorldSpace);
        obstacleAngle = Mathf.Atan2(localObstacle.x, localObstacle.z) * Mathf.Rad2Deg;
        obstacleAngle += addAngle;
    }


    /// <summary>
    /// Opens a window from now to one second later; callers InverseLerp Time.time across it to ease
    /// the front wheels toward a new angle.
    /// </summary>
    protected void InitTimeRotateWheelFront()
    {
       
        m_InitTimeRotate = Time.time;
        m_CarRotateTime = Time.time + 1f;
    }

  
}

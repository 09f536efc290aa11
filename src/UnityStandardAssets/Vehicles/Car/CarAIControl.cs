using System;
using UnityEngine;


namespace UnityStandardAssets.Vehicles.Car
{
    /// <summary>
    /// AI driver: picks a speed from the brake condition, then steers at the target. When a feeler
    /// ray hits something, it steers away from the obstacle instead.
    /// </summary>
    [RequireComponent(typeof(CarControllerBA))]
    public class CarAIControl : MonoBehaviour
    {
        [SerializeField] [Range(0, 1)] private float m_CautiousSpeedFactor = 0.05f;               // percentage of max speed to use when being maximally cautious
        [SerializeField] [Range(0, 180)] private float m_CautiousMaxAngle = 50f;                  // angle of approaching corner to treat as warranting maximum caution
        [SerializeField] private float m_CautiousMaxDistance = 100f;                              // distance at which distance-based cautiousness begins
        [SerializeField] private float m_CautiousAngularVelocityFactor = 30f;                     // how cautious the AI should be when considering its own current angular velocity (i.e. easing off acceleration if spinning!)
        [SerializeField] private float m_SteerSensitivity = 0.05f;                                // how sensitively the AI uses steering input to turn to the desired direction
        [SerializeField] private float m_SteerAvoidSensitivity = 0.05f;                                // how sensitively the AI uses steering input to turn to the desired direction
        [SerializeField] private float m_AccelSensitivity = 0.04f;                                // How sensitively the AI uses the accelerator to reach the current desired speed
        [SerializeField] private float m_BrakeSensitivity = 1f;                                   // How sensitively the AI uses the brake to reach the current desired speed
        [SerializeField] private float m_LateralWanderDistance = 3f;                              // how far the car will wander laterally towards its target
        [SerializeField] private float m_LateralWanderSpeed = 0.1f;                               // how fast the lateral wandering will fluctuate
        [SerializeField] private BrakeCondition m_BrakeCondition = BrakeCondition.TargetDistance; // what should the AI consider when accelerating/braking?
        [SerializeField] private bool m_Driving;                                                  // whether the AI is currently actively driving or stopped.
        [SerializeField] private Transform m_Target;                                              // 'target' the target object to aim for.
        [SerializeField] private bool m_StopWhenTargetReached;                                    // should we stop driving when we reach the target?
        [SerializeField] private float m_ReachTargetThreshold = 2;
        // proximity to target to consider we 'reached' it, and stop driving.

        public int LateralRayDistance = 1;
        public int frontRayDistance= 1;
        public int frontSideRayDistance=1;
        public int sideRayDistance=1;



        private float m_RandomPerlin;             // A random value for the car to base its wander on (so that AI cars don't all wander the same way)
        private CarControllerBA m_CarController;     // The car controller we want to use.
        private float m_AvoidOtherCarTime;        // time until which to avoid another car (used when crashing into something)
        private float m_AvoidOtherCarSlowdown;    // how much to slow down due to colliding with another car, whilst avoiding
        private float m_AvoidPathOffset;          // direction (-1 or 1) in which to offset path to avoid other car, whilst avoiding
        private Rigidbody m_Rigidbody;
        private float desiredSpeed;
        public float maxSteerAngle_FrontSideLeft = -90.5f;
        public float maxSteerAngle_FrontSideRight = 90.5f;

        public float maxSteerAngle_LateralRayLeft = -45f;
        public float maxSteerAngle_LateralRayRight = 45f;

        private void Awake()
        {
            // get the car controller reference
            m_CarController = GetComponent<CarControllerBA>();

            // give the random perlin a random value
            m_RandomPerlin = UnityEngine.Random.value*100;

            m_Rigidbody = GetComponent<Rigidbody>();
        }


        /// <summary>
        /// One ray hit: distance along the ray, extra steer angle for that ray, and the hit point.
        /// </summary>
        public struct RayCastInfo {
            public float distance;
            public float avoidSenstivity;
            public Vector3 positionObstacle;
        }

        /// <summary>
        /// Casts five rays at 0, ±8 and ±20 degrees around the car's up axis, raised by
        /// RayPointPositionAxisY. Each call resets flag and both hit lists; a nonzero flag makes
        /// FixedUpdate use obstacle steering.
        /// </summary>
        private void DrawingRays()
        {
            Vector3 forward = transform.TransformDirection(new Vector3(0, 0, 1));

            RaycastHit hit;

            
            Vector3 start = new Vector3(transform.position.x, transform.position.y + RayPointPositionAxisY, transform.position.z);


            // Positive angles turn toward the car's right in Unity, yet their hits go into
            // infLeftRay with the ...Left angles.
            Debug.DrawRay(start, Quaternion.AngleAxis(20, transform.up) * forward * LateralRayDistance, Color.white);
            Debug.DrawRay(start, Quaternion.AngleAxis(-20, transform.up) * forward * LateralRayDistance, Color.white);


            Debug.DrawRay(start, Quaternion.AngleAxis(8, transform.up) * forward * frontSideRayDistance, Color.white);
            Debug.DrawRay(start, Quaternion.AngleAxis(-8, transform.up) * forward * frontSideRayDistance, Color.white);
            Debug.DrawRay(start, Quaternion.AngleAxis(0, transform.up) * forward * frontRayDistance, Color.white);


            flag = 0;
            infLeftRay = new System.Collections.Generic.List<RayCastInfo>();
            infRightRay= new System.Collections.Generic.List<RayCastInfo>();
            //FRONTAL RAY
            if (Physics.Raycast(start, Quaternion.AngleAxis(0, transform.up) * forward, out hit, frontRayDistance))
            {

                Debug.DrawRay(start, Quaternion.AngleAxis(0, transform.up) * forward * frontRayDistance, Color.red);
                flag++;

                // The front ray steers off its hit point with a fixed 20 degrees. A side hit later
                // overwrites this through CalculateDirSteer.
                ChanceSteerAngle(hit.point, 20);


            }
            if (Physics.Raycast(start, Quaternion.AngleAxis(8, transform.up) * forward, out hit, frontSideRayDistance))
            {

                Debug.DrawRay(start, Quaternion.AngleAxis(8, transform.up) * forward * frontSideRayDistance, Color.red);

                    //calculamos la distancia en la que esta y le metemos un peso (mas cerca donde este el obstaculo mas se gira)

                    //entonces los pesos se meten en una lista de golpeos y asi esa lista
                    //sera la que calcule todo
                flag++;

                RayCastInfo info;

                info.distance = hit.distance;
                // Closer hits add more angle: the full max angle at distance 0, falling to 0 at
                // the ray's end. Example: -90.5 with a hit halfway gives -45.25.
                info.avoidSenstivity = Mathf.Lerp(maxSteerAngle_FrontSideLeft, 0, hit.distance / frontSideRayDistance);
                info.positionObstacle = hit.point;

                infLeftRay.Add(info);
                
            }
            if (Physics.Raycast(start, Quaternion.AngleAxis(-8, transform.up) * forward, out hit, frontSideRayDistance))
            {
                Debug.DrawRay(start, Quaternion.AngleAxis(-8, transform.up) * forward * frontSideRayDistance, Color.red);



                flag++;

                RayCastInfo info;

                info.distance = hit.distance;
                info.avoidSenstivity = Mathf.Lerp(maxSteerAngle_FrontSideRight, 0, hit.distance / frontSideRayDistance);
                info.positionObstacle = hit.point;

                infRightRay.Add(info);
            }

            //LATERAL RAY

            if (Physics.Raycast(start, Quaternion.AngleAxis(20, transform.up) * forward, out hit, LateralRayDistance))
            {
                Debug.DrawRay(start, Quaternion.AngleAxis(20, transform.up) * forward * LateralRayDistance, Color.red);
                flag++;

                RayCastInfo info;

                info.distance = hit.distance;
                info.avoidSenstivity = Mathf.Lerp(maxSteerAngle_LateralRayLeft, 0, hit.distance / LateralRayDistance);
                info.positionObstacle = hit.point;

                infLeftRay.Add(info);

            }

            if (Physics.Raycast(start, Quaternion.AngleAxis(-20, transform.up) * forward, out hit, LateralRayDistance))
            {
                Debug.DrawRay(start, Quaternion.AngleAxis(-20, transform.up) * forward * LateralRayDistance, Color.red);


                flag++;
                RayCastInfo info;

                info.distance = hit.distance;
                info.avoidSenstivity = Mathf.Lerp(maxSteerAngle_LateralRayRight, 0, hit.distance / LateralRayDistance);
                info.positionObstacle = hit.point;

                infRightRay.Add(info);

            }

            // A front-only hit leaves both lists empty, so CalculateDirSteer changes nothing and
            // the front ray's angle stands.
            if(flag !=0)
            {
                CalculateDirSteer(infLeftRay, infRightRay);
            }

        }

        /// <summary>
        /// With hits on one side only, that side's last entry wins: the lateral ray if it hit, else
        /// the front-side ray. With hits on both sides, distances are compared pairwise and the
        /// side that was closer in the last comparison steers. fin stays 0 if the loop ends without
        /// breaking.
        /// </summary>
        private void CalculateDirSteer(System.Collections.Generic.List<RayCastInfo> infLeftRay, System.Collections.Generic.List<RayCastInfo> infRightRay)
        {
            int countL = infLeftRay.Count;
            int countR = infRightRay.Count;
            if (infRightRay.Count == 0)
            {
                if  (countL > 0)
                    ChanceSteerAngle(infLeftRay[countL - 1].positionObstacle, infLeftRay[countL - 1].avoidSenstivity);
            }
            else if (infLeftRay.Count == 0)
            {
                if (countR > 0)
                    ChanceSteerAngle(infRightRay[countR-1].positionObstacle, infRightRay[countR-1].avoidSenstivity);
            }
            else
            {
                //VALOR PARA SABER EL FINAL
                int maxCount;
                int fin = 0;

                if (infLeftRay.Count >= infRightRay.Count)
                {
                    maxCount = infLeftRay.Count;
                }
                else
                {
                    maxCount = infRightRay.Count;
                }

                bool isLeft = false;
                bool isRight = false;

                int leftCount = 0;
                int rightCount = 0;

                for (int i = 0; i < maxCount; i++)
                {                    
                    if (countL - 1 >= leftCount && countR - 1 >= rightCount)
                    {
                        if (infLeftRay[leftCount].distance < infRightRay[rightCount].distance)
                        {
                            isLeft = true;
                            isRight = false;
                            rightCount++;
                        }
                        else
                        {
                            isRight = true;
                            isLeft = false;
                            leftCount++;
                        }
                    }
                    else if (isLeft)
                    {
                        fin = leftCount;
                        break;
                    }
                    else if (isRight)
                    {
                        fin = rightCount;
                        break;
                    }
                    else
                        break;



                }



                if (isLeft)
                {

                    ChanceSteerAngle(infLeftRay[fin].positionObstacle, infLeftRay[fin].avoidSenstivity);
                }
                else if (isRight)
                {

                    ChanceSteerAngle(infRightRay[fin].positionObstacle, infRightRay[fin].avoidSenstivity);
                    
                }
            }


        }

        /// <summary>
        /// Gives the obstacle's local angle, negated to steer away, plus the ray's extra angle.
        /// Example: obstacle 30 degrees right with addAngle 20 gives -10. It overwrites
        /// obstacleAngle, so the last call in a step wins.
        /// </summary>
        private void ChanceSteerAngle(Vector3 pos_WorldSpace, float addAngle=0)
        {
            Vector3 localPosition = transform.InverseTransformPoint(pos_WorldSpace);
            obstacleAngle = (Mathf.Atan2(localPosition.x, localPosition.z) * Mathf.Rad2Deg);
            obstacleAngle *= -1;
            obstacleAngle += addAngle;
        }

        float obstacleAngle;
        float flag;
        System.Collections.Generic.List<RayCastInfo> infRightRay;
        System.Collections.Generic.List<RayCastInfo> infLeftRay;

        public float RayPointPositionAxisY = 0;


        private void FixedUpdate()
        {

            if (m_Target == null || !m_Driving)
            {
                // Car should not be moving,
                // use handbrake to stop
                m_CarController.Move(0, 0, -1f, 1f);
               
                
            }
            else
            {

               

                Vector3 localPosition;
                float angle;
                Vector3 forw = transform.forward;
                // Above 10% of max speed, the velocity direction replaces the facing, so a slide
                // counts as turning. Example: max_speed 100 means above 10.
                if (m_Rigidbody.velocity.magnitude > m_CarController.max_speed*0.1f)
                {
                    forw = m_Rigidbody.velocity;
                }

                desiredSpeed = m_CarController.max_speed;

                // now it's time to decide if we should be slowing down...
                switch (m_BrakeCondition)
                {
                    case BrakeCondition.TargetDirectionDifference:
                        {
                            // the car will brake according to the upcoming change in direction of the target. Useful for route-based AI, slowing for corners.

                            // check out the angle of our target compared to the current direction of the car
                            float approachingCornerAngle = Vector3.Angle(m_Target.forward, forw);

                            // also consider the current amount we're turning, multiplied up and then compared in the same way as an upcoming corner angle
                            float spinningAngle = m_Rigidbody.angularVelocity.magnitude*m_CautiousAngularVelocityFactor;

                            // if it's different to our current angle, we need to be cautious (i.e. slow down) a certain amount
                            float cautiousnessRequired = Mathf.InverseLerp(0, m_CautiousMaxAngle,
                                                                           Mathf.Max(spinningAngle,
                                                                                     approachingCornerAngle));
                            // Example: cautiousness 0.5, max_speed 100, factor 0.05 gives Lerp(100,
                            // 5, 0.5) = 52.5.
                            desiredSpeed = Mathf.Lerp(m_CarController.max_speed, m_CarController.max_speed*m_CautiousSpeedFactor,
                                                      cautiousnessRequired);
                            break;
                        }

                    case BrakeCondition.TargetDistance:
                        {
                            // the car will brake as it approaches its target, regardless of the target's direction. Useful if you want the car to
                            // head for a stationary target and come to rest when it arrives there.

                            // check out the distance to target
                            Vector3 delta = m_Target.position - transform.position;
                            // Caution is 0 at m_CautiousMaxDistance or farther and 1 at the
                            // target. With the default 100, a car 25 away gets 0.75.
                            float distanceCautiousFactor = Mathf.InverseLerp(m_CautiousMaxDistance, 0, delta.magnitude);

                            // also consider the current amount we're turning, multiplied up and then compared in the same way as an upcoming corner angle
                            float spinningAngle = m_Rigidbody.angularVelocity.magnitude*m_CautiousAngularVelocityFactor;

                            // if it's different to our current angle, we need to be cautious (i.e. slow down) a certain amount
                            float cautiousnessRequired = Mathf.Max(
                                Mathf.InverseLerp(0, m_CautiousMaxAngle, spinningAngle), distanceCautiousFactor);
                            desiredSpeed = Mathf.Lerp(m_CarController.max_speed, m_CarController.max_speed*m_CautiousSpeedFactor,
                                                      cautiousnessRequired);
                            break;
                        }

                    case BrakeCondition.NeverBrake:
                        break;
                }

                // Evasive action due to collision with other cars:

                // our target position starts off as the 'real' target position
                Vector3 offsetTargetPos = m_Target.position;


                // if are we currently taking evasive action to prevent being stuck against another car:
                DrawingRays();
                if (Time.time < m_AvoidOtherCarTime)
                {
                    // slow down if necessary (if we were behind the other car when collision occured)
                    desiredSpeed *= 0.5f;
                }
                else
                {
                    // no need for evasive action, we can just wander across the path-to-target in a random way,
                    // which can help prevent AI from seeming too uniform and robotic in their driving
                    offsetTargetPos += m_Target.right*
                                       (Mathf.PerlinNoise(Time.time*m_LateralWanderSpeed, m_RandomPerlin)*2 - 1)*
                                       m_LateralWanderDistance;
                }

                // use different sensitivity depending on whether accelerating or braking:
                float accelBrakeSensitivity = (desiredSpeed < m_CarController.CurrentSpeed)
                                                  ? m_BrakeSensitivity
                                                  : m_AccelSensitivity;

                // decide the actual amount of accel/brake input to achieve desired speed.
                float accel = Mathf.Clamp((desiredSpeed - m_CarController.CurrentSpeed)*accelBrakeSensitivity, -1, 1);

                // decide the steering input: either steer to head towards the target, or if we are
                // avoiding an obstacle, steer the car away from it.

                // using a steer sensitivity (drops off as we approach top speed) helps to prevent oscillation around the target

                // target position in local space:
                localPosition = transform.InverseTransformPoint(offsetTargetPos);
                // Aims at the wander-offset point, not the raw target. Perlin*2-1 maps roughly to
                // -1..1 along the target's right axis.
                angle = Mathf.Atan2(localPosition.x, localPosition.z)*Mathf.Rad2Deg;

                // direct steering is our first steer effect
                float steerAmount = angle;
                float steerFactor;

                if (flag != 0)
                {
                    // Obstacle steering fully replaces target steering. The speed sign flips the
                    // steering when reversing. With sensitivity 0.05, angles beyond ±20 degrees
                    // saturate at ±1.
                    steerFactor = Mathf.Clamp(obstacleAngle*m_SteerAvoidSensitivity, -1, 1)*Mathf.Sign(m_CarController.CurrentSpeed);
                }
                else
                {
                    steerFactor = Mathf.Clamp(steerAmount * m_SteerSensitivity, -1, 1) * Mathf.Sign(m_CarController.CurrentSpeed);
                }

                // feed input to the car controller.
                m_CarController.Move(steerFactor, accel, accel, 0f);

                // if appropriate, stop driving when we're close enough to the target.
                if (m_StopWhenTargetReached && localPosition.magnitude < m_ReachTargetThreshold)
                {
                    // The distance checked is to the offset point, so wander affects when the car
                    // counts as arrived.
                    m_Driving = false;
                }
            }
        }


        public void SetTarget(Transform target)
        {
            // Setting a target also resumes driving.
            m_Target = target;
            m_Driving = true;
        }

        // AI can use different systems to determine when to brake: Using the angle to aim towards the next node,
        // or using the distance from the next node. The tradeoff is processing usage vs. effectiveness.
        public enum BrakeCondition
        {
            NeverBrake,                 // the car simply accelerates at full throttle all the time.
            TargetDirectionDifference,  // the car will brake according to the upcoming change in direction of the target. Useful for route-based AI, slowing for corners.
            TargetDistance,             // the car will brake as it approaches its target, regardless of the target's direction. Useful if you want the car to
            // head for a stationary target and come to rest when it arrives there.
        }

        
    }
}

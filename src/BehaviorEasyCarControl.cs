using UnityEngine;

/// <summary>
/// Easy difficulty driver. It follows the target waypoint, slows by the configured brake condition,
/// and handles avoidance using the flags from DrawingRays.
/// </summary>
public class BehaviorEasyCarControl : BehaviorCarControl
{
    public BehaviorEasyCarControl(Transform transformCarAI, CarControlSettings controlSettings)
    {
        Init(transformCarAI, controlSettings); 
    }
    
    /// <summary>
    /// Also caches m_Target and fwdTransform, which MovementBehaviorCar reads. It must therefore
    /// run first on each frame.
    /// </summary>
    public override void DecideShouldSlowingDown()
    {
        m_Target = m_RaceCarController.m_TargetWayPoint;
        m_PositionTarget = m_RaceCarController.CurrentNodeWayPoint.positionUnitSphere;

        if (m_Target == null || !m_controlSetting.m_Driving)
        {
            // Car should go nowhere, just stop:
            m_CarController.Move(0f, 0f, -1f, 1f);
            return;
        }
        fwdTransform = m_Transform.forward;

        // Above 10% of max_speed, the actual travel direction replaces the nose direction, so
        // corner angles reflect where the car is really moving.
        if (m_Rigidbody.velocity.magnitude > m_CarController.max_speed * 0.1f)
        {
            fwdTransform = m_Rigidbody.velocity;
        }

        desiredSpeed = m_CarController.max_speed;

        // now it's time to decide if we should be slowing down...
        switch (m_controlSetting.m_BrakeCondition)
        {
            case CarControlSettings.BrakeCondition.TargetDirectionDifference:
                {
                    //  the car will brake according to the upcoming change in direction of the target. Useful for route-based AI, slowing for corners.

                    // check out the angle of our target compared to the current direction of the car
                    float approachingCornerAngle = Vector3.Angle(m_Target.forward, fwdTransform);

                    // also consider the current amount we're turning, multiplied up and then compared in the same way as an upcoming corner angle
                    float spinningAngle = m_Rigidbody.angularVelocity.magnitude *
                                          m_controlSetting.m_CautiousAngularVelocityFactor;

                    // if it's different to our current angle, we need to be cautious (i.e. slow down) a certain amount
                    float cautiousnessRequired = Mathf.InverseLerp(0,
                                                                   m_controlSetting.m_CautiousMaxAngle,
                                                                   Mathf.Max(spinningAngle, approachingCornerAngle));
                    // Example: max 100, factor 0.05, corner 25 against a max angle of 50. Caution
                    // is 0.5, so the desired speed is 52.5.
                    desiredSpeed = Mathf.Lerp(m_CarController.max_speed, m_CarController.max_speed * m_controlSetting.m_CautiousSpeedFactor, cautiousnessRequired);
                    break;
                }

            case CarControlSettings.BrakeCondition.TargetDistance:
                {
                    // the car will brake as it approaches its target, regardless of direction.

                    // check out the distance to target
                    Vector3 delta = m_Target.position - m_Transform.position;
                    // With a max distance of 100, a target 25 away gives caution 0.75.
                    float distanceCautiousFactor = Mathf.InverseLerp(m_controlSetting.m_CautiousMaxDistance, 0f, delta.magnitude);

                    // also consider the current amount we're turning, multiplied up and then compared in the same way as an upcoming corner angle
                    float spinningAngle = m_Rigidbody.angularVelocity.magnitude *
                                          m_controlSetting.m_CautiousAngularVelocityFactor;

                    // use whichever factor is the largest - whether we're near the target, or approaching a possible corner
                    float cautiousnessRequired = Mathf.Max(
                                                           Mathf.InverseLerp(0, m_controlSetting.m_CautiousMaxAngle,
                                                                             spinningAngle), distanceCautiousFactor);

                    desiredSpeed = Mathf.Lerp(m_CarController.max_speed, m_CarController.max_speed * m_controlSetting.m_CautiousSpeedFactor, cautiousnessRequired);
                    break;
                }

            case CarControlSettings.BrakeCondition.NeverBrake:
                break;
        }
    }

    /// <summary>
    /// Turns desiredSpeed and the avoidance flags into Move inputs.
    /// </summary>
    public override void MovementBehaviorCar()
    {
         Vector3 targetPos = m_Target.position;
        // A new target restarts the wheel-turn ease.
        if (targetPos != lastTargetPos)
        {
           
           InitTimeRotateWheelFront();
            lastTargetPos = targetPos;
        }
        if (flagAvoidObstacle != 0)
        {
            // Avoidance speed limits stay on for one second after the last frame with a hit.
            m_AvoidOtherCarTime = Time.time + 1;
        }

        if (Time.time < m_AvoidOtherCarTime)
        {

            if (roadComplexity == RoadComplexity.Impassable)
            {
                // The speed ratio here is CurrentSpeed / steer_angle. Lerp clamps it, so the cut
                // bottoms out at 0.3 once the ratio reaches 1.
                desiredSpeed *= Mathf.Lerp(1, 0.3f, m_CarController.CurrentSpeed / m_CarController.steer_angle);
                
            }
            else
            {
                desiredSpeed *= Mathf.Lerp(1, 0.5f, m_CarController.CurrentSpeed / m_CarController.steer_angle);

            }
        }
        else
        {
            // With no recent obstacle, the aim point is pushed one unit along the target's forward
            // direction.
            targetPos += m_Target.forward;
        }

        // use different sensitivity depending on whether accelerating or braking:
       float accelBrakeSensitivity = (desiredSpeed < m_CarController.CurrentSpeed)
                                         ? m_controlSetting.m_BrakeSensitivity
                                         : m_controlSetting.m_AccelSensitivity;

        // decide the actual amount of accel/brake input to achieve desired speed.
       float accel = Mathf.Clamp((desiredSpeed - m_CarController.CurrentSpeed) * accelBrakeSensitivity, -1, 1);

        
        float angle;
        if (flagAvoidObstacle == 0){
            angle = Vector3.SignedAngle(fwdTransform.normalized, m_Target.forward.normalized, Vector3.up);
       
        }
        else{
            angle = obstacleAngle;
        }

       
            float turnAngle = RotateOnTimeWheelsFront(angle );

            // now sent the input to the car controller:
            
            Vector3 localTarget = m_Transform.InverseTransformPoint(targetPos);

            // Steering uses the avoidance angle while an obstacle is active, else the bearing to the
            // target. It flips sign when reversing so that backing up turns the right way.
            float steer = Mathf.Clamp(
                                      (flagAvoidObstacle != 0 ? turnAngle : Mathf.Atan2(localTarget.x, localTarget.z) * Mathf.Rad2Deg) *
                                      m_controlSetting.m_SteerSensitivity,
                                      -1, 1)*Mathf.Sign(m_CarController.CurrentSpeed);

              float handbrake = 0;
           
           // A non-car obstacle only drops throttle. A slower car also pulls the handbrake.
           if (slowDownHandBrake)
           {
               accel = 0;

           }
           else if (handBrake)
           {
               handbrake = 1;
               accel = 0;

           }
            
              // accel is passed as both the throttle and footbrake arguments.
              m_CarController.Move(steer, accel, accel, handbrake);

    }

    /// <summary>
    /// Eases currentAngle toward the target angle mapped to -1..1 over the window set by
    /// InitTimeRotateWheelFront. It returns the angle clamped to the turn limits.
    /// </summary>
    float RotateOnTimeWheelsFront(float targetAngle)
    {
        targetAngle = Mathf.Clamp(targetAngle, m_controlSetting.m_MinAngleTurn, m_controlSetting.m_MaxAngleTurn);

        float timeRotate = Mathf.InverseLerp(m_InitTimeRotate, m_CarRotateTime, Time.time);
        float targetAngleInverseLerpMax=0;
        if (targetAngle > 0)
        {
            targetAngleInverseLerpMax = Mathf.InverseLerp(0,  m_controlSetting.m_MaxAngleTurn, targetAngle);
        
        }
        else
        {
            targetAngleInverseLerpMax =Mathf.InverseLerp(0,  m_controlSetting.m_MaxAngleTurn, Mathf.Abs(targetAngle))*-1;

        }
        currentAngle = Mathf.Lerp(currentAngle, targetAngleInverseLerpMax, timeRotate * 0.1f);

        return targetAngle;
    }




}

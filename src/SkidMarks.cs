/*
 * Draws skid trails for one wheel. Each physics step, for a local or non-networked car, it reads
 * the wheel's ground contact and measures slip only on the Road layer. Slip above either threshold
 * spawns the prefab at the wheel under the car, tells the network through CmdCarSkid and plays
 * skid audio. When slip falls below both thresholds, the trail is moved under
 * car.skid_trails_on_road. Remote cars skip the physics check and are driven through NetworkSkid,
 * which shares the skidding flag and the current trail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkidMarks : MonoBehaviour 
{
    public float start_slip_value = 0.25f;
    public float start_forward_value = .5f;
	public CarControllerBA car;
    public NetworkPlayerController net_controller;
    public GameObject skidmarks_prefab;

    private Rigidbody car_rigidbody;
    private WheelCollider wheel_collider;
    private CarSoundController car_sound;

    private float wheel_slip_amount_sideways;
    private float wheel_slip_amount_forward;
    private GameObject skidmark;
    private bool skidding;
    private WheelHit GroundHit;
    private int road_layer;

    void Start () 
	{
        net_controller = car.gameObject.GetComponent<NetworkPlayerController>();
        car_rigidbody = car.GetComponent<Rigidbody>();
        wheel_collider = GetComponent<WheelCollider>();
        car_sound = car.GetComponent<CarSoundController>();
        road_layer = LayerMask.NameToLayer("Road");
    }
	
    void FixedUpdate()
    {
        // Remote copies of a networked car skip physics sampling, and their skids come through
        // NetworkSkid.
        if (net_controller && !net_controller.isLocalPlayer)
        {
            return;
        }

        if (skidmarks_prefab)
        {
            if (wheel_collider.GetGroundHit(out GroundHit))
            {
                // Slip counts only on the road layer. Off-road contact or no contact clears both
                // values, which also ends a running skid below.
                if (GroundHit.collider.gameObject.layer == road_layer)
                {
                    wheel_slip_amount_sideways = Mathf.Abs(GroundHit.sidewaysSlip);
                    wheel_slip_amount_forward = Mathf.Abs(GroundHit.forwardSlip);
                }
                else
                {
                    wheel_slip_amount_sideways = 0;
                    wheel_slip_amount_forward = 0;
                }
            }
            else
            {
                wheel_slip_amount_sideways = 0;
                wheel_slip_amount_forward = 0;
            }
            // Either sideways slip above start_slip_value or forward slip above
            // start_forward_value is enough, and both are compared as absolute values.
            if (wheel_slip_amount_sideways > start_slip_value || wheel_slip_amount_forward > start_forward_value)
            {
                // if we have slip and we aren't currently skidding, let's start skidding
                if (!skidding)
                {
                    // StartCoroutine runs the routine up to its first yield at once, so skidding
                    // is already true before the next step and no second trail is spawned.
                    StartCoroutine("StartSkidTrail");
                    //instantiate in network too
                    if (net_controller && net_controller.isLocalPlayer)
                    {
                        net_controller.CmdCarSkid(true);
                    }
                }
                car_sound.PlaySkidAudio(true);
            }
            else if (skidding)
            {
                // Stopping by the same string name matches the routine that was started by name.
                StopCoroutine("StartSkidTrail");
                DeatachSkidMarks();
                //destroy in the network too
                if (net_controller && net_controller.isLocalPlayer)
                {
                    net_controller.CmdCarSkid(false);
                }
                car_sound.PlaySkidAudio(false);
                skidding = false;
            }
        }
    }

    /// <summary>
    /// Only reparents the current trail; the field keeps referring to it until a new trail replaces
    /// it.
    /// </summary>
    public void DeatachSkidMarks()
    {
        if (skidmark)
        {
            skidmark.transform.parent = car.skid_trails_on_road.transform;
        }
    }

    public void DestroySkidMarks()
    {
        if (skidmark)
        {
            Object.Destroy(skidmark);
        }
    }

    public void NetworkSkid(bool skid)
    {        
        if (skid)
        {
            // A remote start also requires car.CanDrawSkidmarks, while the audio plays even when
            // no trail is started.
            if (!skidding && car.CanDrawSkidmarks)
            {                
                StartCoroutine("StartNetworkSkidTrail");
            }
            if (car_sound)
            {
                car_sound.PlaySkidAudio(true);
            }
        }
        else
        {
            if (skidding)
            {
                StopCoroutine("StartNetworkSkidTrail");
                if (skidmark)
                {
                    DeatachSkidMarks();
                }
                if (car_sound)
                {
                    car_sound.PlaySkidAudio(false);
                }
                skidding = false;
            }
        }
    }

    public IEnumerator StartSkidTrail()
    {
        skidding = true;

        skidmark = Instantiate(skidmarks_prefab);

        while (skidmark == null)
        {
            yield return null;
        }

        // Parenting to the wheel first makes localPosition relative to the wheel, and re-parenting
        // to the car afterwards keeps the world position. Example: radius 0.4 gives a local offset
        // of (0, 0.6, 0) from the wheel.
        skidmark.transform.parent = this.gameObject.transform;
        if (wheel_collider)
        {
            skidmark.transform.localPosition = ((Vector3.down * (wheel_collider.radius - 1)));
        }
        skidmark.transform.parent = car.transform;
    }

    public IEnumerator StartNetworkSkidTrail()
    {
        skidding = true;

        skidmark = Instantiate(skidmarks_prefab);

        // Unlike StartSkidTrail, this loops every frame, placing the trail at the wheel again
        // until NetworkSkid(false) stops it.
        while (true)
        {
            if (skidmark == null)
            {
                yield return null;
                continue;
            }
            skidmark.transform.parent = this.gameObject.transform;
            if (wheel_collider)
            {
                skidmark.transform.localPosition = ((Vector3.down * (wheel_collider.radius - 1)));
            }
            skidmark.transform.parent = car.transform;
            yield return true;
        }
    }
}

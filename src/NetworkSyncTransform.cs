/*
 * Keeps a networked car's position and rotation in step across its copies. The owning copy checks
 * each physics step whether its rotation or speed moved past a threshold, or whether the car is
 * stopped and not yet marked final. If so, it sends position, speed, Euler angles, forward vector
 * and flags to the server through a command, and the SyncVars carry them on to the other copies.
 * Each frame, the other copies glide toward the last synced position at the synced speed, or snap
 * to it once stopped. A coroutine also snaps them every update_pos_rot_interval seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkSyncTransform : NetworkBehaviour
{
    public float velThreshold = 0.1f;
    public float rotThreshold = 0.1f;
    public float update_pos_rot_interval = 0.2f;
    Vector3 ref_interpolation_speed = Vector3.zero;
    Vector3 forward_vector = Vector3.zero;

    [SyncVar]
    private Vector3 lastPosition;
    [SyncVar]
    private float lastVelocity;
    [SyncVar]
    private Vector3 lastRotation;
    [SyncVar]
    private Vector3 lookForward;
    [SyncVar]
    public bool final_position;
    [SyncVar]
    public bool stopped;
    [SyncVar]
    public bool go_forward = true;

    private CarControllerBA car_controller;
    private float pos_interpolation_step;
    private Rigidbody _rigidbody;

    /// <summary>
    /// The owning copy (local player or holder of authority) sends values; every other copy only
    /// follows them.
    /// </summary>
    bool IsMaster { get { return isLocalPlayer || hasAuthority; } }
    private bool rotChanged;
    private Quaternion final_rotation;

    private void Start()
    {
        car_controller = GetComponent<CarControllerBA>();
        _rigidbody = GetComponent<Rigidbody>();

        //sync up all values at start
        lastPosition = transform.position;
        lastVelocity = _rigidbody.velocity.magnitude;
        lastRotation = transform.localEulerAngles;
        lookForward = transform.forward;

        // Every interval the other copies snap the car to the last synced position and rotation.
        StartCoroutine("UpdatePosAndRotOverTime");
    }

    void Update()
    {
        if (IsMaster)
        {
            return;
        }
        //all clients receive the update and update their positions
        Move();
    }

    private void FixedUpdate()
    {
        if (!IsMaster)
        {
            return;
        }

        // Also true when speed alone changed by more than velThreshold, not just rotation.
        rotChanged = IsRotationChanged();
        stopped = IsStopped();

        if (rotChanged || ((stopped) && (!final_position)))
        {
            // The sign of the motor input sets the direction the other copies glide in; zero
            // counts as forward.
            if (car_controller.Motor >= 0)
            {
                go_forward = true;
            }
            else
            {
                go_forward = false;
            }

            CmdSendUpdateValues(transform.position, _rigidbody.velocity.magnitude, transform.localEulerAngles, transform.forward, stopped, final_position, go_forward);
            // These local values become the baseline for the next IsRotationChanged comparison, so
            // a send happens only after a new change.
            lastPosition = transform.position;
            lastVelocity = _rigidbody.velocity.magnitude;
            lastRotation = transform.localEulerAngles;
            lookForward = transform.forward;
        }
    }

    public override int GetNetworkChannel()
    {
        return 3;
    }

    public override float GetNetworkSendInterval()
    {
        return (1f/10000);
    }

    void Move()
    {
        if(!stopped)
        {
            // Distance this frame is speed times frame time, e.g. speed 10 at 0.02 s gives 0.2
            // units.
            pos_interpolation_step = lastVelocity * Time.deltaTime;
            if (go_forward)
            {
                // The target is one unit ahead of (or behind) the synced position along this
                // copy's forward vector, and MoveTowards never overshoots it.
                forward_vector = transform.forward + lastPosition;
            }
            else
            {
                forward_vector = lastPosition - transform.forward;
            }

            transform.position = Vector3.MoveTowards(transform.position, forward_vector, pos_interpolation_step);
            transform.rotation = Quaternion.LookRotation(lookForward, Vector3.up);
            final_position = false;
        }
        else
        {
            // Once stopped, snap to the synced pose and mark it final.
            UpdatePosAndRot(false);

        }
    }

    /// <summary>
    /// Runs on the server, and assigning the SyncVars there sends the new values to clients.
    /// </summary>
    [Command(channel = 2)]
    void CmdSendUpdateValues(Vector3 pos, float vel, Vector3 rot, Vector3 lookF, bool is_stopped, bool is_final_pos, bool _go_forward)
    {
        lastPosition = pos;
        lastVelocity = vel;
        lastRotation = rot;
        lookForward = lookF;
        stopped = is_stopped;
        final_position = is_final_pos;
        go_forward = _go_forward;
    }

    bool IsRotationChanged()
    {
        return (Vector3.Distance(transform.localEulerAngles, lastRotation) > rotThreshold || (Mathf.Abs(_rigidbody.velocity.magnitude - lastVelocity) > velThreshold));
    }

    bool IsStopped()
    {
        // Speeds under 0.5 round to 0 and count as stopped.
        return (Mathf.RoundToInt(_rigidbody.velocity.magnitude) == 0) ? true : false;
    }

    public float pVelocity
    {
        get
        {
            return lastVelocity;
        }
    }

    /// <summary>
    /// Only the non-coroutine call marks the car stopped and final. Both paths then reset the
    /// baselines from the snapped transform and this copy's rigidbody speed.
    /// </summary>
    void UpdatePosAndRot(bool from_coroutine)
    {
        transform.position = lastPosition;
        final_rotation = transform.rotation;
        final_rotation.eulerAngles = lastRotation;
        transform.rotation = final_rotation;

        if (!from_coroutine)
        {
            stopped = true;
            final_position = true;
        }

        lastPosition = transform.position;
        lastVelocity = _rigidbody.velocity.magnitude;
        lastRotation = transform.localEulerAngles;
        lookForward = transform.forward;
    }

    /// <summary>
    /// Loops for the object's lifetime, and only non-owning copies snap.
    /// </summary>
    IEnumerator UpdatePosAndRotOverTime()
    {
        while (true)
        {
            yield return new WaitForSeconds(update_pos_rot_interval);
            if (!IsMaster)
                UpdatePosAndRot(true);
            yield return true;
        }
    }
}

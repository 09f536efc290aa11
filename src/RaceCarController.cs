/*
 * Follows the car's progress along a waypoint graph as a segment from previousNode to currentNode,
 * and moves to the next node once the car's position projects past the segment's end. Crossing the
 * node whose positionNode is 1 counts a lap. Laps, race position and the finish go through
 * NetworkPlayerController on a network server and otherwise through RaceManager, where laps and
 * position are reported only for the user-controlled car. Start must seed the first segment before
 * Update navigates, and only a single-player game or server does either. The same segment is used
 * to decide whether the car needs a reset and where to place it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RaceCarController : MonoBehaviour
{
    /// <summary>
    /// Backs the CurrentPositionRace getter; it is zero after Start until a position is first
    /// assigned.
    /// </summary>
    int lastPositionRace { get; set; }

    public bool endKartRace { get; set; }
    private bool isSinglePlayerOrServer;

    public int lapsToGive;
    public int lapsForStanding;

    private int currentPositionRace;
    public int CurrentPositionRace
    {
        get
        {
            return lastPositionRace;
        }
        set
        {
            // Ignores assignments after the race has finished and repeats of the current value, so
            // the updates below fire only on a real change.
            if (!endKartRace && lastPositionRace != value)
            {
                lastPositionRace = value;
                currentPositionRace = lastPositionRace;

                // A network server forwards the position through its NetworkPlayerController;
                // otherwise only the user-controlled car reports to RaceManager, so AI cars send
                // nothing here.
                if (LobbyManagerController.instance.isNetworkActive && LobbyManagerController.instance.local_player.isServer)
                {
                    GetComponent<NetworkPlayerController>().UpdateCarPosition(currentPositionRace);
                }
                else if (isUserController)
                {
                    RaceManager.Instance.ChangePlayerPosition(currentPositionRace);
                }
                // Offline, every change to a position of 3 or better also triggers RaceManager's
                // first-position handling, whichever branch ran above.
                if (currentPositionRace <= 3 && !LobbyManagerController.instance.isNetworkActive)
                {
                    RaceManager.Instance.ChangeFirstPosition();
                }
            }
        }
    }

    public Transform m_TargetWayPoint;
    public NodeWayPoint previousNodeWayPoint;
    private NodeWayPoint currentNodeWayPoint;
    public NodeWayPoint CurrentNodeWayPoint
    {
        get
        {
            return currentNodeWayPoint;
        }
        set
        {            
            currentNodeWayPoint = value;            
            // Setting the node also retargets m_TargetWayPoint to that node's transform, which
            // keeps both in step.
            m_TargetWayPoint = currentNodeWayPoint.Value;
        }
    }

    public Vector3 currentNode;
    public Vector3 previousNode;

    public int firstWaypointPassed { get; set; }

    // Use this for initialization
    void Start()
    {
        endKartRace = false;
        lastPositionRace = 0;
        firstWaypointPassed = 0;
        car_controller = GetComponent<CarControllerBA>();     
        isUserController = car_controller._is_user_control;        
        // Any exception from the lobby query makes the car act as single player or server, so it
        // still navigates.
        try
        {
            isSinglePlayerOrServer = LobbyManagerController.instance.IsSinglePlayerOrServer();
        }
        catch (System.Exception)
        {
            isSinglePlayerOrServer = true;
        }
        if (isSinglePlayerOrServer)
        {
            // The first segment checked runs from the goal waypoint to the start waypoint.
            CurrentNodeWayPoint = RaceManager.Instance.graphWayPoint.GetStartWayPoint();
            currentNode = currentNodeWayPoint.Value.position;

            previousNodeWayPoint = RaceManager.Instance.graphWayPoint.GetGoalWayPoint();
            previousNode = previousNodeWayPoint.Value.position;

            UpdateCurrentAndPreviousNodes();
        }

        lapsToGive = RaceManager.Instance.lapsRace;
        // Both lap counters start at the race's lap count and then diverge, because only
        // lapsForStanding drops on the first crossing of node 1.
        lapsForStanding = lapsToGive;
        posInitMove = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (isSinglePlayerOrServer)
        {
            CheckNetworkMove();                       
        }
    }

    private Vector3 posInitMove;
    void CheckNetworkMove()
    {
        // Re-bases posInitMove whenever the car is more than one unit away from it (squared
        // distance above 1).
        if((transform.position - posInitMove).sqrMagnitude > 1)
        {
            posInitMove = transform.position;
        }
        NavigateTowardsWayPoint();
    }
    

    private bool isUserController;
    private CarControllerBA car_controller;
    /// <summary>
    /// Reports a reset as needed when the car faces more than 90 degrees away from the segment
    /// direction, or sits behind previousNode along it. Example: previous (0,0,0), current
    /// (0,0,10), facing (0,0,-1) gives dotFacing -10, so the result is true.
    /// </summary>
    public bool restartIsNeeded()
    {        
        Transform car_controller_trans = car_controller.transform;
        Vector3 forwardNodes = currentNode - previousNode;
           
        float dotFacing = Vector3.Dot((car_controller_trans.forward), (forwardNodes));
        float dotPosition = Vector3.Dot((car_controller_trans.position - previousNode), (forwardNodes));
        return (dotFacing < 0 || dotPosition < 0);
    }

    void UpdateCurrentAndPreviousNodes()
    {
        if (LobbyManagerController.instance.isNetworkActive)
        {
            if (LobbyManagerController.instance.local_player.isServer)
            {
                GetComponent<NetworkPlayerController>().RpcUpdateCurrentAndPreviousNodes(currentNode, previousNode);
            }
        }
    }

    public void NavigateTowardsWayPoint()
    {       
        // Once lapsToGive reaches zero, the car stops advancing through waypoints.
        if (lapsToGive > 0)
        {
            // Projects the car onto the segment direction, and the node counts as passed when the
            // projection exceeds the segment length. Example: previous (0,0,0), current (0,0,10),
            // car at (1,0,11) gives dot 11 > 10, so the car advances.
            float magnitude = (currentNode - previousNode).magnitude;
            Vector3 dirToCurrent = (currentNode - previousNode).normalized;
            float dot = Vector3.Dot( transform.position - previousNode, dirToCurrent);
            if (dot > magnitude)
            {                
                previousNodeWayPoint = CurrentNodeWayPoint;
                previousNode = currentNode;
                
                // Branch nodes pick a random neighbour through the graph, and plain nodes take
                // their next neighbour.
                if (CurrentNodeWayPoint.hasNeighbors)
                {
                    CurrentNodeWayPoint = RaceManager.Instance.graphWayPoint.ChooseRandomNeighborNode(currentNodeWayPoint);
                }
                else
                {
                    CurrentNodeWayPoint = CurrentNodeWayPoint.GetNextNeighBor();
                }
                currentNode = currentNodeWayPoint.Value.position;


                // Records on the new node where the car came from, so the branch check below can
                // look back at it.
                CurrentNodeWayPoint.PreviousNeighbor = previousNodeWayPoint;

                UpdateCurrentAndPreviousNodes();                

                // Node 1 marks a lap. lapsForStanding drops on every crossing, but lapsToGive
                // drops only from the second crossing on, because firstWaypointPassed becomes 1
                // only after the first one.
                if(CurrentNodeWayPoint.positionNode == 1)
                {                   
                    lapsForStanding--;
                    if(firstWaypointPassed == 1)
                        lapsToGive--;

                    if (LobbyManagerController.instance.isNetworkActive && LobbyManagerController.instance.local_player.isServer)
                    {
                        GetComponent<NetworkPlayerController>().UpdateLaps(lapsToGive);
                    }
                    else if (isUserController)
                    {
                        RaceManager.Instance.ChangeLaps(lapsToGive);
                    }

                    if (lapsToGive == 0)
                    {
                        // A network server leaves the finish to the RPC. Otherwise the race ends
                        // here: RaceManager checks the finish and the car controller is flagged as
                        // finished.
                        if (LobbyManagerController.instance.isNetworkActive && LobbyManagerController.instance.local_player.isServer)
                        {
                            GetComponent<NetworkPlayerController>().RpcUpdateFinishPlayerBehaviour();
                        }
                        else
                        {
                            endKartRace = true;
                            RaceManager.Instance.CheckEndRace(this);
                            GetComponent<CarControllerBA>().FinishRace = true;
                        }                        
                    }
                    firstWaypointPassed = 1;
                }
                
            }           

            // This runs every frame, not only when advancing, so while the segment leaves a branch
            // node a user-controlled car keeps choosing again between that node's neighbours by
            // its facing.
            if (CurrentNodeWayPoint.PreviousNeighbor.hasNeighbors)
            {
                PredictNewGoal(CurrentNodeWayPoint.PreviousNeighbor);
            }
        }
    }

    private void PredictNewGoal(NodeWayPoint previousWaypointNode)
    {
        // Picks whichever of the first two neighbours the car's forward direction points at more,
        // measured from previousNode, and a tie goes to neighbour 1. Example: forward (0,0,1),
        // neighbour 0 at (-5,0,5) and neighbour 1 at (5,0,2) relative to previousNode give dots 5
        // and 2, so neighbour 0 is chosen.
        if (previousWaypointNode.hasNeighbors && isUserController)
        {
            Vector3 toNeighbor0 = (previousWaypointNode.Neighbors[0].Value.position - previousNode);
            Vector3 toNeighbor1=  (previousWaypointNode.Neighbors[1].Value.position - previousNode);
            Vector3 forward = car_controller.transform.forward;
            float dotNeighbor0 = Vector3.Dot(forward, toNeighbor0);
            float dotNeighbor1 = Vector3.Dot(forward, toNeighbor1);
            CurrentNodeWayPoint = (dotNeighbor0 <= dotNeighbor1) ? previousWaypointNode.Neighbors[1] : previousWaypointNode.Neighbors[0];
            currentNode = currentNodeWayPoint.Value.position;

            UpdateCurrentAndPreviousNodes();
        }
        
    }

    void LookCarForward(Vector3 relativePosToLook)
    {
        transform.rotation = Quaternion.LookRotation(relativePosToLook);
        
    }

    public void SendResetTransformCar()
    {
        // Offline the car is reset directly. Online only the server sends the reset RPC with its
        // segment, and a call on a client does nothing.
        if (!LobbyManagerController.instance.isNetworkActive)
        {
            RestartTransformCar();
            return;
        }
        if (GetComponent<NetworkPlayerController>().isServer)
        {            
            GetComponent<NetworkPlayerController>().RpcResetCar(currentNode, previousNode);
        }        
    }

    public void RestartTransformCar()
    {
        RestartTransformCar(currentNode, previousNode);
    }

    public void RestartTransformCar(Vector3 next, Vector3 previous)
    {
        // Skid trails are detached before the car is moved.
        car_controller.br_skid.DeatachSkidMarks();
        car_controller.bl_skid.DeatachSkidMarks();
        car_controller.fr_skid.DeatachSkidMarks();
        car_controller.fl_skid.DeatachSkidMarks();

        Vector3 dirNode = next - previous;
        Vector3 norDirNode = dirNode.normalized;

        // Clamps the car's projection onto the segment between 0 and the segment length. Example:
        // previous (0,0,0), next (0,0,10): a car at (3,0,15) projects to 15 and lands on (0,0,10),
        // and one at (2,0,-4) projects to -4 and lands on previous.
        float distanceRestart = Mathf.Min(dirNode.magnitude, Mathf.Max(0, Vector3.Dot(transform.position - previous, norDirNode)));

        transform.position = previous + distanceRestart * norDirNode;

        LookCarForward(norDirNode);
        // Both velocities are zeroed so the car does not keep sliding or spinning after being
        // placed.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
    }

    public bool IsUserController
    {
        get
        {
            return isUserController;
        }
    }
}

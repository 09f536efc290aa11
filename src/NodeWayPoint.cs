using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A waypoint of the track, linked to its neighbors as a node of the graph
/// </summary>
public class NodeWayPoint : MonoBehaviour {

    #region atributes
    public List<NodeWayPoint> neighbors;
    public NodeWayPoint previousNeighbor;
    public Weighing weighingDifficulty;
    private Transform value;
    private bool isVisited;
    public int positionNode;
    public Vector3 positionUnitSphere;

    /// <summary>
    /// The weight is read from the current RaceManager difficulty on every access.
    /// </summary>
    public int GetWeighNode { get => weighingDifficulty.WeighNode; }
    public List<NodeWayPoint> Neighbors { get => neighbors; set => neighbors = value; }
    public Transform Value { get => value; set => this.value = value; }
    public bool IsVisited { get => isVisited; set => isVisited = value; }
    public int NeighborsCount { get => neighbors.Count; }
    public NodeWayPoint PreviousNeighbor { get => previousNeighbor; set => previousNeighbor = value; }
    public bool hasNeighbors {
        get {
            // True only when there are two or more neighbors, meaning there is a choice to make.
            if (NeighborsCount > 1)
                return true;
            return false;
        }
    }
    #endregion

    private void Awake() {
        value = transform;
        GenerateRandomPosition();
        isVisited = false;
    }

    #region Methods
    private void GenerateRandomPosition() {
        Vector3 randomPoint = value.position + Random.onUnitSphere;
        // The waypoint's position plus a unit-sphere offset on x and z, at the waypoint's height.
        positionUnitSphere = new Vector3(randomPoint.x, value.position.y, randomPoint.z);
    }

    /// <summary>
    /// Return the first neighbor, or the goal waypoint when there is none
    /// </summary>
    public NodeWayPoint GetNextNeighBor() {
        // Throws when the list is empty. The goal fallback is used only when the first entry is
        // null.
        if (Neighbors[0] != null)
            return Neighbors[0];
        return Singleton<RaceManager>.Instance.graphWayPoint.GetGoalWayPoint();
    }

    public void Visit() {
        isVisited = true;
    }

    public void AddEdge(NodeWayPoint vertex) {
        neighbors.Add(vertex);
    }

    public void AddEdges(List<NodeWayPoint> newNeighbors) {
        neighbors.AddRange(newNeighbors);
    }

    public void RemoveEdge(NodeWayPoint vertex) {
        neighbors.Remove(vertex);
    }
    #endregion

    /// <summary>
    /// Weigh of the node for each difficulty of the game
    /// </summary>
    [System.Serializable]
    public struct Weighing {
        [Range(0, 5)]
        public int weighEasy;
        [Range(0, 5)]
        public int weighNormal;
        [Range(0, 5)]
        public int weighHard;
        private int weighNode;

        public int WeighNode {
            get {
                // For any difficulty outside these three cases, the last stored weighNode is
                // returned.
                switch (Singleton<RaceManager>.Instance.typeDifficultyGame) {
                    case TypeDifficulty.Easy:
                        weighNode = weighEasy;
                        break;
                    case TypeDifficulty.Normal:
                        weighNode = weighNormal;
                        break;
                    case TypeDifficulty.Hard:
                        weighNode = weighHard;
                        break;
                }
                return weighNode;
            }
            set {
                weighNode = value;
            }
        }
    }
}

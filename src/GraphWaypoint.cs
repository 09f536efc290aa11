using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Represent the waypoints that car needs toward as a graph
/// </summary>
public class GraphWaypoint {

    #region atributes
    private List<NodeWayPoint> nodes;
    private NodeWayPoint initialWaypoint;
    [HideInInspector]
    public int currentWayPoint;

    private int size;

    public List<NodeWayPoint> Nodes { get => nodes; }
    public int Size { get => nodes.Count; }
    public int lastWaypointNode { get; set; }
    #endregion

    public void updateInitialWaypoint(NodeWayPoint node) {
        if(node != null) {
            this.initialWaypoint = node;
        }
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public GraphWaypoint() {
        lastWaypointNode = 0;
    }

    /// <summary>
    /// Constructor with parameter
    /// </summary>
    /// <param name="initialNodes">nodes of the graph</param>
    public GraphWaypoint(List<NodeWayPoint> initialNodes) {
        this.nodes = initialNodes;
        this.size = nodes.Count;
        lastWaypointNode = 0;
    }

    #region Methods
    
    /// <summary>
    /// Method to get the waypoints inside a gameObject as a List format
    /// That means that the gameObject has as a child all the waypoints that 
    /// @param wayPointsContainer
    /// /// </summary>
    public void GetWayPointList(GameObject wayPointsContainer) {
        // GetComponentsInChildren also includes a NodeWayPoint on the container itself, and
        // inactive children are skipped.
        NodeWayPoint[] auxiliarWayPoints = wayPointsContainer.GetComponentsInChildren<NodeWayPoint>();
        nodes = new List<NodeWayPoint>(auxiliarWayPoints);

        SortWaypointList();

    }

    /// <summary>
    /// return the list sorted by this goalWaypoint
    /// </summary>
    public void SortWaypointList() {
        // update the node that the waypoints need ordered
        updateLastNode();

        // Each node's score is its longest path length to the node at lastWaypointNode, so the
        // list must still be in the order updateLastNode indexed.
        NodeWayPoint[] sortedNodes = sortByDistanceToGoalWaypoint(nodes.ToArray());
        nodes = new List<NodeWayPoint>(sortedNodes);
        // update the index of the waypoint in the list
        for(int i=0; i<nodes.Count; i++) {
            // positionNode is the node's index in the sorted list, so index 0 gets the largest
            // BreadthFirstSearch value.
            nodes[i].positionNode = i;
        }
        // The first node gets Count instead of 0, so it ranks after every other node. With 5 nodes
        // the positions are 5,1,2,3,4.
        nodes[0].positionNode = nodes.Count;
    }

    /// <summary>
    /// Return the start waypoint (that's exists in all list)
    /// </summary>
    /// <returns>The start waypoint.</returns>
    public NodeWayPoint GetStartWayPoint() {
        // Returns null on an empty list instead of throwing.
        if(nodes.Count > 0)
            return nodes[0];
        return null;
    }

    /// <summary>
    /// Return the goal waypoint (the last one in the list)
    /// </summary>
    /// <returns>The goal waypoint.</returns>
    public NodeWayPoint GetGoalWayPoint() {
        if (nodes.Count > 0)
            return nodes[nodes.Count - 1];
        return null;
    }

    /// <summary>
    /// Choose the next waypoint
    /// method that defines if i have multiple options, that will consider the
    /// weighing typeDifficulty of the node for choosing the best node
    /// </summary>
    /// <returns>The next optimal node.</returns>
    /// <param name="currentNode">Current node.</param>
    public NodeWayPoint ChooseRandomNeighborNode(NodeWayPoint currentNode) {
        // Step 1: getNeighbors of currentNode
        // Step 2: chooses the randomNeighbor that depends on the weighs of the option

        // Step 1:
        float sumWeight = 0;
        // Assumes at least one neighbor; an empty list throws at neighbors[0].
        List<NodeWayPoint> neighbors = currentNode.Neighbors;
        foreach (NodeWayPoint neigh in neighbors) {
            sumWeight += neigh.GetWeighNode;
        }

        // if there node i need chooses a random path
        // else, just choose the unique path
        if (sumWeight >= 1) { // there are multiple choices
            int choosedNode = 0; // safe access in the index zero
            int accumulatorImportance = 0; // that's watch if the accumulatorImportance > item
            // The draw is a float in [0, sumWeight]. With weights 2,0,3 the running sums are
            // 2,2,5, so a draw up to 2 picks the first neighbor and above 2 picks the third: each
            // neighbor in proportion to its weight, and a zero-weight one never.
            float choosenValue = UnityEngine.Random.Range(0f, sumWeight); // gets a random number
            for (choosedNode = 0; choosedNode < neighbors.Count; choosedNode++) {
                accumulatorImportance += neighbors[choosedNode].GetWeighNode;

                // verifying if exists the node of numberSelected
                if (accumulatorImportance >= choosenValue) {
                    break; // i achieved the node that i wanted
                }
            }
            // The last running sum equals sumWeight and the draw never exceeds it, so the loop
            // always breaks before running past the end.
            return neighbors[choosedNode];

        } else {// there are nodeChoices <= 1 
            return neighbors[0]; // returns the unique node in that case
        }

    }

    public void AddNode(NodeWayPoint node) {
        nodes.Add(node);
    }

    public void RemoveVertex(NodeWayPoint node) {
        nodes.Remove(node);
    }
    public bool HasVertex(NodeWayPoint node) {
        return nodes.Contains(node);
    }
    public void DepthFirstSearch(NodeWayPoint root) {

        // IsVisited is never reset here, so a second search from the same nodes prints nothing.
        if (!root.IsVisited) {
            System.Console.Write(root.Value + " ");
            root.Visit();

            foreach (NodeWayPoint v in root.Neighbors) {
                DepthFirstSearch(v);
            }
        }
    }

    /// <summary>
    /// this method get the breadth first search
    /// It was modified from his original implementation, cause it created
    /// a recursive method that changed from all call the maximum distance
    /// with the sum of all edges from the origin node to the finish node.
    /// </summary>
    /// <returns>The breadth first search.</returns>
    /// <param name="root">Root.</param>
    public float BreadthFirstSearch(NodeWayPoint root, NodeWayPoint lastNode) {
        Queue<Tuple<NodeWayPoint, float>> queue = new Queue<Tuple<NodeWayPoint, float>>();
        queue.Enqueue(new Tuple<NodeWayPoint, float>(root, 0));
        Dictionary<string, float> mapFirmsWaypointToWeigh = new Dictionary<string, float>();
        // Nodes are keyed by GameObject name, so two waypoints with the same name count as one
        // node.
        mapFirmsWaypointToWeigh.Add(root.name, 0);

        float valueArrived = 0f;
        while(queue.Count > 0) {
            Tuple<NodeWayPoint, float> tupleNode = queue.Dequeue();
            NodeWayPoint node = tupleNode.Item1;
            float graphWeigh = tupleNode.Item2;
            // Paths stop at lastNode, and the result is the longest path length among those that
            // reach it. It stays 0 when root is lastNode or lastNode cannot be reached.
            if(node == lastNode) {
                valueArrived = Math.Max(valueArrived, graphWeigh);
                continue;
            }

            foreach (NodeWayPoint neigh in node.Neighbors) {
                float weighHere = (node.transform.position - neigh.transform.position).magnitude;
                if (!mapFirmsWaypointToWeigh.ContainsKey(neigh.name)) {
                    queue.Enqueue(new Tuple<NodeWayPoint, float>(neigh, graphWeigh + weighHere));
                    mapFirmsWaypointToWeigh.Add(neigh.name, graphWeigh + weighHere);
                } else if (mapFirmsWaypointToWeigh[neigh.name] < graphWeigh + weighHere) {
                    queue.Enqueue(new Tuple<NodeWayPoint, float>(neigh, graphWeigh + weighHere));
                    mapFirmsWaypointToWeigh[neigh.name] = graphWeigh + weighHere;
                }
            }

        }

        return valueArrived;

    }
    #endregion

    #region helperMethods
    private NodeWayPoint[] sortByDistanceToGoalWaypoint(NodeWayPoint[] auxWayPoints) {
		int n = auxWayPoints.Length;
		float[] distances = new float[n];
		for (int i = 0; i < n; i++)
			distances [i] = 0;

		for (int i = 0; i < n; i++)
			distances [i] = BreadthFirstSearch (auxWayPoints [i], auxWayPoints [lastWaypointNode]);

		// Sorts both arrays together, largest distance first, using O(n²) swaps. The sort is not
		// stable, so ties may come out in any order.
		for (int i = 0; i < n - 1; i++) {
			for (int j = i + 1; j < n; j++) {
				if (distances [j] > distances [i]) {
					float temp = distances [j];
					distances [j] = distances [i];
					distances [i] = temp;

					NodeWayPoint temp2 = auxWayPoints [j];
					auxWayPoints [j] = auxWayPoints [i];
					auxWayPoints [i] = temp2;
				}
			}
		}
		return auxWayPoints;
	}

    public void updateLastNode() {
        if (initialWaypoint == null)
            return;
        // The finish is the node named like initialWaypoint.previousNeighbor, which must be set.
        // If no name matches, lastWaypointNode keeps its old value.
        string name = initialWaypoint.previousNeighbor.name;
        for(int i=0; i<nodes.Count; i++) {
            if (name == nodes[i].name)
                this.lastWaypointNode = i;

        }
    }
    #endregion
}

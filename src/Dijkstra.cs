/*
 * Finds the cheapest route from a target nation back to the nearest nation owned by a given
 * player, where entering a nation costs its troop count. PathToNation runs a Dijkstra search
 * outward from the destination, choosing the lowest-cost open node by a linear scan.
 * ReconstructPath then follows the parent links to build the route. The two lists are instance
 * fields cleared at the start of each search, so an instance holds the state of only one search at
 * a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dijkstra {

    /// <summary>
    /// Open nodes whose cost can still drop.
    /// </summary>
    List<DijkstraNode> toExploreList = new List<DijkstraNode>();
    /// <summary>
    /// Settled nodes. Their cost is final, so they are skipped when reached again.
    /// </summary>
    List<DijkstraNode> shortestPathTree = new List<DijkstraNode>();

    public class DijkstraNode
    {
        public Nation n;
        public DijkstraNode nodeUsedToReachThisNode;
        /// <summary>
        /// Sum of the troops of the nations entered after the destination. The destination node
        /// keeps the default of 0.
        /// </summary>
        public float g;

        public DijkstraNode(Nation n)
        {
            this.n = n;
        }
    }

    /// <summary>
    /// Walks parent links from the found node, so the list starts at the player's nation and ends
    /// at the destination, whose node has no parent.
    /// </summary>
    private List<Nation> ReconstructPath(DijkstraNode endNode)
    {
        List<Nation> path = new List<Nation>(10);
        DijkstraNode current = endNode;
        do
        {
            path.Add(current.n);
            current = current.nodeUsedToReachThisNode;
        } while (current != null);

        return path;
    }

    private DijkstraNode FindDijkstraNodeWithNation(Nation nation, List<DijkstraNode> list)
    {
        foreach (DijkstraNode dijkstraNode in list)
        {
            if (dijkstraNode.n == nation)
            {
                return dijkstraNode;
            }
        }
        
        return null;
    }

    public List<Nation> PathToNation(Nation destination, Player player)
    {
        toExploreList.Clear();
        shortestPathTree.Clear();

        toExploreList.Add(new DijkstraNode(destination));
        while (toExploreList.Count > 0)
        {
            // The strict < keeps the earliest listed node when costs tie.
            DijkstraNode topNode = toExploreList[0];
            foreach (DijkstraNode node in toExploreList)
            {
                if (node.g < topNode.g)
                {
                    topNode = node;
                }
            }

            // Ownership is checked when a node is selected, not when it is added, so the first
            // owned nation taken off is the cheapest one reachable. If the destination itself is
            // owned, the path holds only that nation.
            if (topNode.n.Owner == player)
            {
                return ReconstructPath(topNode);
            }

            toExploreList.Remove(topNode);
            shortestPathTree.Add(topNode);

            foreach(Nation connection in topNode.n.connections)
            {
                // A connection that is already settled cannot get a cheaper cost.
                DijkstraNode connectionDijkstraNode = FindDijkstraNodeWithNation(connection, shortestPathTree);
                if (connectionDijkstraNode != null)
                {
                    continue;
                }

                connectionDijkstraNode = FindDijkstraNodeWithNation(connection, toExploreList);

                // Example: from the destination (g 0), a neighbor with 3 troops gets g 3 and one
                // with 5 gets g 5, so the 3-troop neighbor is expanded next.
                float costFromThisNode = topNode.g + connection.Troops;

                //no need for heuristic since we just want to reach a nation owned by the player
                if (connectionDijkstraNode == null)
                {
                    connectionDijkstraNode = new DijkstraNode(connection);
                    connectionDijkstraNode.g = costFromThisNode;
                    connectionDijkstraNode.nodeUsedToReachThisNode = topNode;
                    toExploreList.Add(connectionDijkstraNode);
                }
                else if (costFromThisNode < connectionDijkstraNode.g)
                {
                    connectionDijkstraNode.nodeUsedToReachThisNode = topNode;
                    connectionDijkstraNode.g = costFromThisNode;
                }
            }
        }
        // Reached when no nation owned by the player is connected to the destination.
        return null;
    }

}

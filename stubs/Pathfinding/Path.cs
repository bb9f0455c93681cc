// Stand-in for the A* Pathfinding Project's path types (Path, OnPathDelegate, GraphNode, NNInfo): no navigation mesh is rebuilt, so a path is the straight line from start to end and every node is walkable.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public readonly List<Vector3> vectorPath;
        /// <summary>
        /// Never set here; in A* it marks a failed path.
        /// </summary>
        public bool error;

        internal Path(Vector3 start, Vector3 end) => vectorPath = new List<Vector3> { start, end };

        public bool CanTraverse(GraphNode node) => node != null && node.Walkable;
    }

    public class GraphNode
    {
        public bool Walkable = true;
        public Vector3 position;
    }

    public struct NNInfo
    {
        public GraphNode node;
    }
}

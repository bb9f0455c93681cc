// Stand-in for the A* Pathfinding Project's grid graph and graph data: a width x depth grid of walkable nodes around center (in the XZ plane, as A* lays grids out), made by Scan.
using UnityEngine;

namespace Pathfinding
{
    public class GridGraph
    {
        public AstarPath active;
        public int width = 10, depth = 10;
        public float nodeSize = 1f;
        public Vector3 center;
        public Vector2 unclampedSize = new Vector2(10f, 10f);
        GraphNode[] m_Nodes;

        public void UpdateSizeFromWidthDepth() => unclampedSize = new Vector2(width, depth) * nodeSize;

        internal void Scan()
        {
            // Nodes stay walkable at center's height; A*'s grid graph raycasts height and checks
            // colliders.
            m_Nodes = new GraphNode[width * depth];
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                    m_Nodes[z * width + x] = new GraphNode { position = Corner + new Vector3((x + 0.5f) * nodeSize, 0f, (z + 0.5f) * nodeSize) };
        }

        Vector3 Corner => center - new Vector3(width * nodeSize, 0f, depth * nodeSize) * 0.5f;

        // The node whose cell holds the position, or the nearest edge cell; no node before the graph is scanned.
        public NNInfo GetNearest(Vector3 position)
        {
            if (m_Nodes == null || m_Nodes.Length == 0) return new NNInfo();
            Vector3 local = (position - Corner) / nodeSize;
            int x = Mathf.Clamp(Mathf.FloorToInt(local.x), 0, width - 1), z = Mathf.Clamp(Mathf.FloorToInt(local.z), 0, depth - 1);
            return new NNInfo { node = m_Nodes[z * width + x] };
        }
    }

    public class AstarData
    {
        public GridGraph gridGraph = new GridGraph();
    }
}

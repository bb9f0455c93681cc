// Stand-in for the A* Pathfinding Project's AstarPath scene component: the active one holds the graph data and scans its grid on Awake and on Scan.
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public AstarData astarData = new AstarData();

    void Awake()
    {
        active = this;
        astarData.gridGraph.active = this;
        Scan();
    }

    void OnDestroy()
    {
        if (active == this) active = null;
    }

    public void Scan() => astarData.gridGraph.Scan();
}

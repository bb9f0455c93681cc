// Stand-in for the A* Pathfinding Project's AIPath mover: while it has a target it asks its Seeker for a path every repathRate seconds and moves along the path at speed (straight, no physics) until the end is reached.
using System.Collections;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
public class AIPath : MonoBehaviour
{
    public Transform target;
    public float speed = 3f;

    /// <summary>
    /// These are fixed constants here, whereas the A* Pathfinding Project's AIPath has public
    /// repathRate and endReachedDistance fields that can be set per agent, with the same defaults
    /// of 0.5 and 0.2.
    /// </summary>
    const float repathRate = 0.5f, endReachedDistance = 0.2f;
    protected Seeker seeker;
    protected Transform tr;
    protected Path path;
    int currentWaypointIndex;
    float lastRepath = -9999f;
    bool canSearchAgain = true, startHasRun, targetReached;

    protected virtual void Awake()
    {
        seeker = GetComponent<Seeker>();
        tr = transform;
    }

    protected virtual void Start()
    {
        startHasRun = true;
        OnEnable();
    }

    protected virtual void OnEnable()
    {
        lastRepath = -9999f;
        canSearchAgain = true;
        if (!startHasRun) return;
        seeker.pathCallback -= OnPathComplete;
        seeker.pathCallback += OnPathComplete;
        StartCoroutine(RepeatTrySearchPath());
    }

    protected virtual void OnDisable()
    {
        if (seeker != null) seeker.pathCallback -= OnPathComplete;
        path = null;
    }

    IEnumerator RepeatTrySearchPath()
    {
        while (true)
        {
            float wait = repathRate - (Time.time - lastRepath);
            if (wait <= 0f && canSearchAgain && target != null)
            {
                lastRepath = Time.time;
                canSearchAgain = false;
                seeker.StartPath(tr.position, target.position);
                wait = repathRate;
            }
            yield return new WaitForSeconds(Mathf.Max(wait, 0f));
        }
    }

    public virtual void OnPathComplete(Path p)
    {
        canSearchAgain = true;
        if (p.error) return;
        path = p;
        currentWaypointIndex = 1;
        targetReached = false;
    }

    protected virtual void OnTargetReached() { }

    protected virtual void Update()
    {
        if (path == null || targetReached) return;
        float step = speed * Time.deltaTime;
        while (step > 0f)
        {
            Vector3 waypoint = path.vectorPath[currentWaypointIndex];
            Vector3 toWaypoint = waypoint - tr.position;
            bool last = currentWaypointIndex == path.vectorPath.Count - 1;
            float dist = toWaypoint.magnitude;
            if (last && dist <= endReachedDistance)
            {
                targetReached = true;
                OnTargetReached();
                return;
            }
            if (dist > step || last) { tr.position += toWaypoint / dist * Mathf.Min(step, dist); return; }
            tr.position = waypoint;
            step -= dist;
            currentWaypointIndex++;
        }
    }
}

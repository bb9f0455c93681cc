/*
 * Drives an object along an array of waypoints. Drive, Stop and the Navigating setter switch
 * movement on and off, and switching on with no target asks NextPoint for a starting point. Each
 * Update turns toward the target at a capped angular rate and moves more slowly the sharper the
 * turn. Once the object is within the point's radius, Update takes the next point from NextPoint
 * and stops when none is returned. NextPoint walks the array in the current direction and, at
 * either end, reverses when looping or ends the route.
 */
using UnityEngine;
using System;

#region NAVIAGTION_POINT
[Serializable]
public class CarNavigationPoint
{
    public Vector3 position = Vector3.zero;
    /// <summary>
    /// Distance at which Update counts this point as reached and advances.
    /// </summary>
    public float radius = 0.25f;
}
#endregion


[Serializable]
public class CarNavigation : MonoBehaviour
{
    /// <summary>
    /// Current waypoint; null means none chosen yet or the route has ended, and Update then does
    /// nothing.
    /// </summary>
    private CarNavigationPoint m_target;

    [SerializeField]
    private bool m_navigating;

    public enum MovingDirection
    {
        Forward,
        Backward
    }

    [SerializeField]
    private MovingDirection m_direction;

    [SerializeField]
    private float m_speed = 0.5f;

    /// <summary>
    /// Degrees per second; Update converts it to radians for RotateTowards.
    /// </summary>
    [SerializeField]
    private float m_turningSpeed = 90f;

    [SerializeField]
    private CarNavigationPoint[] m_navigationPoints = new CarNavigationPoint[0];

    /// <summary>
    /// When true the route ping-pongs between its two ends instead of stopping.
    /// </summary>
    [SerializeField]
    private bool m_loop = true;

    #region PUBLIC_PROPERTIES
    public bool Loop
    {
        get
        {
            return m_loop;
        }
        set
        {
            m_loop = value;
        }
    }

    public CarNavigationPoint[] NavigationPoints
    {
        get
        {
            return m_navigationPoints;
        }
        set
        {
            m_navigationPoints = value;
        }
    }

    public CarNavigationPoint Target
    {
        get
        {
            return m_target;
        }
        set
        {
            m_target = value;
        }
    }

    public float Speed
    {
        get
        {
            return m_speed;
        }
        set
        {
            m_speed = value;
        }
    }

    public MovingDirection Direction
    {
        get
        {
            return m_direction;
        }
        set
        {
            m_direction = value;
        }
    }

    public bool Navigating
    {
        get
        {
            return m_navigating;
        }
        set
        {
            // Only a missing target is filled, so switching on again after Stop keeps the current
            // point.
            if (value && m_target == null)
            {
                m_target = NextPoint();
            }
            m_navigating = value;
        }
    }
    #endregion

    #region PUBLIC_METHODS
    public void Drive()
    {
        this.Navigating = true;
    }

    public void Stop()
    {
        this.Navigating = false;
    }
    #endregion

    #region PRIVATE_METHODS

    /// <summary>
    /// Returns null for an empty array, or at an end without loop. With three points, Forward and
    /// target index 2, index 3 is out of range; with loop on, direction becomes Backward and
    /// execution falls through to return the last point, index 2, again, so the following call
    /// yields index 1. A target that is not in the array gives IndexOf −1, so Forward then picks
    /// index 0.
    /// </summary>
    private CarNavigationPoint NextPoint()
    {
        if (m_navigationPoints.Length > 0)
        {
            int index;
            CarNavigationPoint point;

            if (m_target != null)
            {
                index = Array.IndexOf(m_navigationPoints, m_target) + ((m_direction == MovingDirection.Forward) ? 1 : -1);

                if (index >= 0 && index < m_navigationPoints.Length)
                {
                    point = m_navigationPoints[index];
                    return point;
                }
                else
                {
                    if (m_loop)
                    {
                        m_direction = (m_direction == MovingDirection.Forward) ? MovingDirection.Backward : MovingDirection.Forward;
                    }
                    else
                    {
                        return null;
                    }

                }
            }

            // Reached with no current target or after a reversal: Forward starts from the first
            // point, Backward from the last.
            point = (m_direction == MovingDirection.Forward) ? m_navigationPoints[0] : m_navigationPoints[m_navigationPoints.Length - 1];
            return point;
        }
        return null;
    }

    #endregion

    #region MONO_BEHAVIOUR

    void Update()
    {

        if (m_target != null && m_navigating)
        {

            Vector3 direction = m_target.position - this.transform.position;

            float rotationAngle = Vector3.Angle(direction.normalized, this.transform.forward);

            // Maximum radians to turn this frame; 90°/s at 0.02 s gives about 0.031 rad.
            float turningStep = (m_turningSpeed / Mathf.Rad2Deg) * Time.deltaTime;
            this.transform.forward = Vector3.RotateTowards(this.transform.forward, direction, turningStep, 0).normalized;

            // Capped by the remaining distance, so a straight-line step cannot overshoot the
            // target.
            float movingStep = Mathf.Min(m_speed * Time.deltaTime, direction.magnitude);
            // 0 when facing the target and 1 at 90° or more; 45° gives 0.5, which halves the step
            // below.
            float angleMultiplier = Mathf.Clamp(rotationAngle, 0, 90) / 90;

            //Slow down turns
            movingStep *= (1 - angleMultiplier);

            Vector3 forward = this.transform.forward.normalized;
            Vector3 directionNormalized = direction.normalized;
            // Blends the toward-target direction with the current heading, weighted up to three
            // times by the turn; the sum's length can reach (1 + 3·multiplier) times movingStep.
            Vector3 step = (directionNormalized + forward * angleMultiplier * 3) * movingStep;

            this.transform.Translate(step, Space.World);

            // Entering the radius advances the route, and a null next point ends navigation
            // through Stop.
            if ((this.transform.position - m_target.position).magnitude <= m_target.radius)
            {
                m_target = NextPoint();

                if (m_target == null)
                {
                    this.Stop();
                }
            }
        }

    }

    #endregion
}

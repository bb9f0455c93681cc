using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Component handling all kinds of shooting behaviour in the game.
/// Each shooter has its own sets of areas targeting and avoiding balloons.
/// </summary>
public class Shooter : MonoBehaviour
{
    /// <summary>
    /// Represents the area where the projectile lands.
    /// Should it be on ground plane or somewhere in the air?
    /// </summary>
    [System.Serializable]
    public class ShootingArea
    {
        public float z;
        public Rect area;
        public Quaternion rotation;
        public ShootingArea()
        {
            Initialize(Vector3.zero, 1, 1, Quaternion.identity);
        }

        public ShootingArea(Vector3 center, float width, float height)
        {
            Initialize(center, width, height, Quaternion.identity);
        }

        public ShootingArea(Vector3 center, float width, float height, Quaternion rotation)
        {
            Initialize(center, width, height, rotation);
        }

        public ShootingArea(ShootingArea other)
        {
            Initialize(other.Center, other.area.width, other.area.height, other.rotation);
        }

        public Vector3 Center
        {
            // The Rect holds only x and y, so z is stored beside it.
            get { return new Vector3(area.center.x, area.center.y, z); }
            set
            {
                area.center = new Vector2(value.x, value.y);
                z = value.z;
            }
        }

        /// <summary>
        /// Initialize non-default constructed shooting area.
        /// </summary>
        private void Initialize(Vector3 center, float width, float height, Quaternion rotation)
        {
            // Rect is stored from its corner: center (4, 2) with size 2 by 2 gives x 3, y 1.
            area = new Rect(center.x - width * 0.5f, center.y - height * 0.5f, width, height);
            this.rotation = rotation;
            this.z = center.z;
        }

        /// <summary>
        /// Generate a random position within the area in a given direction.
        /// </summary>
        public Vector3 RandomPosition()
        {
            // Offsets are taken around the center in the area's own plane, then turned by rotation
            // and moved to Center.
            float x = RandRange.RandFloat(-0.5f * area.width, 0.5f * area.width);
            float y = RandRange.RandFloat(-0.5f * area.height, 0.5f * area.height);
            if (x == 0 && y == 0) return Center;
            return rotation * new Vector3(x, y) + Center;
        }
    }

    public bool directFire;
    public GameObject projectile;

    public bool rotateProjectile = true;

    public float shootingVelocity = 12;

    [SerializeField]
    private AnimationCurve trajectory;

    [SerializeField]
    private bool adjustForElevation;

    [Header("Projectile trajectory")]
    [SerializeField]
    private float projectileFlightDuration = 2;
    [SerializeField]
    private float trajectoryHeightMultiplier = 1;

    /// <summary>
    /// Areas where the shooter can fire.
    /// </summary>
    [SerializeField]
    [Header("Areas")]
    public ShootingArea[] targetAreas;

    /// <summary>
    /// Areas where the shooter will avoid shooting.
    /// Used so that each shooter can define their on area and no longer has to cover the scene.
    /// </summary>
    [SerializeField]
    public ShootingArea[] missAreas;

    /// <summary>
    /// Local position of projectile emission relative to shooter.
    /// </summary>
    public Vector3 relativeShootingPoint = new Vector3(0, 0, -3);

    /// <summary>
    /// Position of projectile emission in world space coordinates.
    /// </summary>
    public Vector3 ShootingPoint
    {
        get { return transform.TransformPoint(relativeShootingPoint); }
        set { relativeShootingPoint = transform.InverseTransformPoint(value); }
    }

    /// <summary>
    /// Shoot a projectile "randomly" in the shooting areas aiming to miss/hit a target.
    /// </summary>
    /// <param name="miss">If true, will shoot projectiles that avoid hitting targets. Otherwise the shooter aims to target all the balloons.</param>
    /// <returns>Returns the fired projectile.</returns>
    public GameObject Shoot(bool miss)
    {
        ShootingArea[] areas = miss ? missAreas : targetAreas;
        // With no areas, nothing is fired and the warning is logged.
        if (areas.Length > 0)
        {
            // We want to select a shooting area that is nearest to the shooter first.
            // We lazily generate this list every time the shooter is used.
            LinkedList<ShootingArea> list = new LinkedList<ShootingArea>();
            list.AddFirst(areas[0]);
            for (int i = 1; i < areas.Length; i++)
            {
                ShootingArea area = areas[i];
                float distance = Vector3.Distance(ShootingPoint, area.Center);
                for (LinkedListNode<ShootingArea> node = list.First; node != null; node = node.Next)
                {
                    float distance2 = Vector3.Distance(ShootingPoint, node.Value.Center);
                    if (distance < distance2)
                    {
                        list.AddBefore(node, area);
                        break;
                    }

                    if (node.Next == null)
                    {
                        // Moving node onto the new tail ends the loop. Otherwise the next pass
                        // would reach the added area and append it again without end.
                        node = list.AddAfter(node, area);
                    }
                }
            }

            GameObject projectile = null;
            // Pick random areas, moving towards the nearest ones, until a projectile is fired.
            for (int length = areas.Length; projectile == null && length > 0;)
            {
                length = RandRange.RandInt(0, length);
                projectile = Shoot(GetNodeAt(list, length).Value);
            }
            return projectile;
        }
        Debug.LogWarning(name + " in " + transform.root.name + " is unable to shoot since the target areas are too far away");
        return null;
    }

    /// <summary>
    /// Walks position steps from First. Returns null when position is at or past Count, and First
    /// for 0 or a negative position.
    /// </summary>
    public static LinkedListNode<T> GetNodeAt<T>(LinkedList<T> list, int position)
    {
        LinkedListNode<T> node = list.First;
        for (int i = 0; i < position && node != null; node = node.Next, i++) ;

        return node;
    }

    public GameObject Shoot(ShootingArea area)
    {
        Vector3 pos = area.RandomPosition();
        return Shoot(pos);
    }

    /// <summary>
    /// Shoot a projectile towards a given position.
    /// The direction is always along the straight line between the shooting point and target position.
    /// </summary>
    /// <param name="targetPos">Position the projectile should land at.</param>
    /// <returns>The instantiated projectile.</returns>
    public GameObject Shoot(Vector3 targetPos)
    {
        // Without a projectile prefab this returns null, which the area loop in Shoot(bool) treats
        // as a failed shot.
        if (projectile != null)
        {
            Vector3 pos = ShootingPoint;
            Vector3 pos2 = targetPos;
            // A target equal to the shooting point gives a zero direction.
            Vector3 direction = (pos2 - pos).normalized;

            return ShootTowards(direction, targetPos);
        }

        return null;
    }

    /// <summary>
    /// Shoot towards a given direction.
    /// This method can be used for scripted shooting in cutscenes or animations.
    /// </summary>
    /// <param name="direction">Normalized direction of shooting.</param>
    /// <returns>The instantiated projectile.</returns>
    public GameObject ShootTowards(Vector3 direction, Vector3 targetPos)
    {
        GameObject projectile = Instantiate(this.projectile);
        projectile.transform.position = ShootingPoint;
        if (rotateProjectile) projectile.transform.forward = direction;

        BaseProjectile proj = projectile.GetComponent<BaseProjectile>();
        // The instance is returned even without a BaseProjectile, just without a launched
        // trajectory.
        if (proj == null)
        {
            Debug.LogWarning("Didn't find BaseProjectile based component!");
        }
        else
        {
            proj.ShootProjectile(ShootingPoint, targetPos, projectileFlightDuration, trajectory, trajectoryHeightMultiplier, adjustForElevation);
        }
        return projectile;
    }

    /// <summary>
    /// Get the shooting angle we need to hit the given target.
    /// </summary>
    /// <param name="from">Position of the shooter.</param>
    /// <param name="to">Position of the target.</param>
    /// <param name="velocity">Velocity of the projectile.</param>
    /// <param name="useDirectAngle">Return the direct or the high angle.</param>
    /// <returns>Returns the shooting angle if there is one needed to hit the target.</returns>
    public static float ShootingAngle(Vector3 from, Vector3 to, float velocity, bool useDirectAngle = false)
    {
        //Makes sure the coordinates are within a relevant plane.
        float hDiff = Vector3.Distance(new Vector3(to.x, from.y, to.z), from);
        float vDiff = to.y - from.y;

        return ShootingAngle(hDiff, vDiff, velocity, useDirectAngle);
    }

    public static float ShootingAngle(float hDiff, float vDiff, float velocity, bool useDirectAngle = false)
    {
        float result = float.NegativeInfinity;
        float resultDirect = float.NegativeInfinity;

        float h = vDiff;
        float x = hDiff;
        float v = velocity;
        float v2 = v * v;
        
        float gravity = Physics.gravity.magnitude;
        // Discriminant of the projectile equation v^4 - g(g x^2 + 2 h v^2). Below 0, the target is
        // out of reach at this speed.
        float sqrt = v2 * v2 - gravity * (gravity * x * x + 2 * h * v2);
        if (sqrt >= 0)
        {
            // The two roots are the high lob and the flatter direct shot, both in radians. With v
            // 10, g 10, x 10 and h 0 the discriminant is 0 and both are atan(1), 45 degrees.
            result = Mathf.Atan((v2 + Mathf.Sqrt(sqrt)) / (gravity * x));
            resultDirect = Mathf.Atan((v2 - Mathf.Sqrt(sqrt)) / (gravity * x));
            if (useDirectAngle) return Mathf.Min(result, resultDirect);
            return Mathf.Max(result, resultDirect);
        }
        // Negative infinity marks an unreachable target.
        return float.NegativeInfinity;
    }
}

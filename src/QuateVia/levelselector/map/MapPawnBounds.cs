/*
 * Stores a serialized box relative to the object; WorldBounds only offsets its center by
 * transform.position, with no rotation or scale applied.
 */
namespace QuateVia.levelselector.map
{
  using UnityEngine;

  public class MapPawnBounds : MonoBehaviour
  {
    [SerializeField]
    private Bounds m_bounds;

    public Vector3 Center
    {
      get { return m_bounds.center; }
      set { m_bounds.center = value; }
    }

    public Vector3 Size
    {
      get { return m_bounds.size; }
      set { m_bounds.size = value; }
    }

    public Bounds LocalBounds
    {
      get { return m_bounds; }
    }

    public Bounds WorldBounds
    {
      get { return new Bounds(transform.position + m_bounds.center, m_bounds.size); }
    }
  }
}

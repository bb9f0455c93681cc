/*
 * Base for map cards: the category is always MAP, AfterUseDelay is 0 unless overridden, and
 * MapScreenModule finds the map screen on demand.
 */
namespace QuateVia.levelselector.map
{
    public abstract class BaseMapCardBehaviour : BaseCardBehaviour
    {
        private MapScreen m_mapScreen;

        public MapScreen MapScreenModule
        {
            get
            {
                // Tries the cached value, then the MapScreen singleton, then a scene search; if
                // all three fail it returns null and tries again on the next access.
                if (m_mapScreen == null)
                {
                    m_mapScreen = MapScreen.Instance;
                }

                if (m_mapScreen == null)
                {
                    m_mapScreen = FindObjectOfType<MapScreen>();
                }

                return m_mapScreen;
            }
        }
        
        public override CardCategory GetCategory()
        {
            return CardCategory.MAP;
        }
        
        public virtual float AfterUseDelay
        {
            get
            {
                return 0.0f;
            }
        }

    }
}

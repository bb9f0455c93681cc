/*
 * Holds two research-mode options as a value type; a default instance has a zero seconds limit and
 * does not hide descriptions.
 */
namespace QuateVia.game
{
    public struct ResearchSettings
    {
        public float limitExtraActivitySeconds;
        public bool hideItemDescription;
    }
}

/*
 * The zero value is SoundOnly, not Default, so an uninitialized field means sound only.
 */
namespace QuateVia.game
{
    public enum InstructorType
    {
        SoundOnly,
        Default,
        Pelican,
        Starling
    }
}

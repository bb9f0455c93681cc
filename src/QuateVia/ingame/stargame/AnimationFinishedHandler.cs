/*
 * Parameterless callback type for signalling that a star-game animation has finished.
 */
namespace QuateVia.ingame.stargame
{
    public delegate void AnimationFinishedHandler();
}

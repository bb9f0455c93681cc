/*
 * A callback type that takes one QueuedSound and returns nothing.
 */
namespace QuateVia.sound
{
	public delegate void SoundListener(QueuedSound sound);
}

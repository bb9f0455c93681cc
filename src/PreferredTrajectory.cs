/// <summary>
/// Chooses between a high and a low trajectory.
/// </summary>
public enum PreferredTrajectory
{
	HIGH,
	LOW
}

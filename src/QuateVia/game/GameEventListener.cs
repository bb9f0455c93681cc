namespace QuateVia.game
{
	/// <summary>Listener of one kind of input event of an object (see EventDispatcher).</summary>
	public delegate void GameEventListener<in T>(T e) where T : BaseEvent;
}

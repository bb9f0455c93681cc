/// <summary>
/// Callback that receives a worm together with its previous and new state.
/// </summary>
public delegate void WormStateChangeHandler(Worm w, Worm.WormState oldState, Worm.WormState newState);

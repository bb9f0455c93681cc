using UnityEngine;

namespace MenuSystem
{
	/// <summary>
	/// The drag area of a grid menu (the shop's card grid). Only its type is used: it is the sender of
	/// ShopScreen.HandleDragAreaTouchStarted, which nothing subscribes.
	/// </summary>
	public class GridDragUpdater : MonoBehaviour
	{
	}
}

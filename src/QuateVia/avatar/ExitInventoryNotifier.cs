using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar
{
	/// <summary>
	/// Tells the listeners when the inventory's exit button is clicked.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ExitInventoryNotifier : MonoBehaviour
	{
		public delegate void ClickedHandler();

		public event ClickedHandler ClickedListeners;

		void Awake()
		{
			// The RequireComponent attribute makes sure a Button is present here.
			GetComponent<Button>().onClick.AddListener(HandleClicked);
		}

		void HandleClicked()
		{
			// The event is null when nothing is subscribed.
			if (ClickedListeners != null)
			{
				ClickedListeners();
			}
		}
	}
}

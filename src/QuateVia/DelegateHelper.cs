using System;

namespace QuateVia
{
	public static class DelegateHelper
	{
		/// <summary>
		/// Adds a listener to an event's delegate unless it is already subscribed; the caller casts the result back.
		/// </summary>
		public static Delegate RegisterEvent(Delegate current, Delegate added)
		{
			if (added == null) return current;

			// Each listener of a multicast delegate is checked on its own, so only those not yet
			// subscribed are appended, in order.
			foreach (Delegate listener in added.GetInvocationList()) {
				if (current != null && Array.IndexOf(current.GetInvocationList(), listener) >= 0) continue;
				current = Delegate.Combine(current, listener);
			}
			return current;
		}
	}
}

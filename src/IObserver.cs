///IObserver interface should be implemented by all classes wishing to receive Notifications.

using UnityEngine;

public interface IObserver {
	
	/// <summary>
	/// Object resolves to UnityEngine.Object here, through the using directive.
	/// </summary>
	void Notify(Object sender);

}

///This Interface should be implemented by any class that does not wish the Observer instance
///to keep a hard reference to it . All observable objects should implement this interface.

using UnityEngine;

public interface IObservable {

	void NotifyObservers();
	/// <summary>
	/// Register takes the IObserver interface, so any observer implementation can subscribe.
	/// </summary>
	void Register(IObserver observer);
	bool Unregister(IObserver observer);
}

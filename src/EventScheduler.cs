/*
 * Singleton timer that calls scheduled callbacks once its accumulated Time.deltaTime reaches their
 * due time. Strong events keep their delegate alive. Weak events hold the delegate only through a
 * WeakReference and are dropped unrun if it has been collected. Instance reuses the
 * GameController-tagged object, or creates one, and each Update advances the timer and then
 * handles weak events before strong ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventScheduler : MonoBehaviour {

	private static EventScheduler instance;

	/// <summary>
	/// RemoveScheduledEvent compares this struct by value, so it removes the first entry with the
	/// same delegate and due time.
	/// </summary>
	public struct ScheduledEvent
	{
        public ScheduledEventMethod eventMethod;
		public float TimeToCall;
	}

    public struct ScheduledWeakEvent
    {
        public System.WeakReference eventRef;
        public float TimeToCall;
    }

	LinkedList<ScheduledWeakEvent> scheduledWeakEvents = new LinkedList<ScheduledWeakEvent>();
	List<ScheduledEvent> scheduledEvents = new List<ScheduledEvent>();
	float timer = 0;

	public static EventScheduler Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject controller = GameObject.FindGameObjectWithTag("GameController");
				if (controller == null)
					controller =new GameObject("EventScheduler");
				instance = controller.AddOrGetComponent<EventScheduler>();
			}
			return instance;
		}
	}

	void OnDestroy(){
		instance=null;
	}

	internal void ScheduleWeakEvent(ScheduledEventMethod eventMethod, float delay)
    {
        var scheduledEvent = new ScheduledWeakEvent();
        scheduledEvent.eventRef = new System.WeakReference(eventMethod);
        // Due times are relative to timer, which starts at zero for this component and follows
        // scaled time, so a delay of 2 fires on the first Update where timer is at least 2 more
        // than now.
        scheduledEvent.TimeToCall = timer + delay;
        scheduledWeakEvents.AddLast(scheduledEvent);
    }

	internal ScheduledEvent ScheduleEvent(ScheduledEventMethod eventMethod, float delay)
	{
		var scheduledEvent = new ScheduledEvent();
		scheduledEvent.eventMethod = eventMethod;
		scheduledEvent.TimeToCall = timer + delay;
		scheduledEvents.Add(scheduledEvent);
		return scheduledEvent;
	}

	internal void RemoveScheduledEvent(ScheduledEvent s)
	{
		scheduledEvents.Remove(s);
	}

	internal void Clear()
	{
		scheduledEvents.Clear();
		scheduledWeakEvents.Clear();
	}

	void Update () {
		timer += Time.deltaTime;
        HandleWeakEvents();
		HandleEvents();
	}

	void HandleEvents()
	{
		// Walking backwards keeps RemoveAt from shifting entries not yet visited; events appended
		// by a callback land past the current index and wait for a later frame.
		for (int i = scheduledEvents.Count - 1; i >= 0; i--)
		{
			var s = scheduledEvents[i];
			if (timer >= s.TimeToCall)
			{
				s.eventMethod();
				scheduledEvents.RemoveAt(i);
			}
		}
	}

    void HandleWeakEvents()
    {
        LinkedListNode<ScheduledWeakEvent> node = scheduledWeakEvents.First;
        while(node != null)
        {
            // The next node is read before the current one may be removed, so removal does not
            // break the walk.
            var next = node.Next;
            ScheduledWeakEvent weakEvent = node.Value;
            System.WeakReference reference = node.Value.eventRef;
            if(reference == null || !reference.IsAlive)
            {
                scheduledWeakEvents.Remove(node);
            }
            else if(timer >= weakEvent.TimeToCall)
            {
                ScheduledEventMethod evMethod = (ScheduledEventMethod)reference.Target;
                evMethod();
                scheduledWeakEvents.Remove(node);
            }
            node = next;
        }
    }
    public void ScheduleNextFrame(System.Action action)
    {
        StartCoroutine(NextFrameRoutine(action));
    }

    IEnumerator NextFrameRoutine(System.Action action)
    {
        // Yielding null resumes the coroutine on the next frame, after which the action runs.
        yield return null;
        action();
    }
}

/*
 * Relays page-turn notifications to UnityEvents assigned in the Inspector: begin and turned pass
 * an integer delta, and progress passes an integer plus a float.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

#region Event classes
[Serializable]
public class PageEvent : UnityEvent<int>
{
}

[Serializable]
public class PageProgressEvent : UnityEvent<int, float>
{
}
#endregion

public class PageTurnListener : MonoBehaviour
{
	public PageEvent onPageTurnBegin = new PageEvent();
	public PageEvent onPageTurned = new PageEvent();
	public PageProgressEvent onPageTurnProgress = new PageProgressEvent();
	
	public void OnPageTurnBegin(int delta)
	{
		if (onPageTurnBegin != null)
		{
			onPageTurnBegin.Invoke(delta);
		}
	}
	
	public void OnPageTurned(int delta)
	{
		if (onPageTurned != null)
		{
			onPageTurned.Invoke(delta);
		}
	}

	/// <summary>
	/// Takes an AnimationEvent so that an animation clip event can call it; the event's
	/// intParameter and floatParameter become the two arguments.
	/// </summary>
	public void OnPageTurnProgress(AnimationEvent e) {
		if (onPageTurnProgress != null)
		{
			onPageTurnProgress.Invoke(e.intParameter, e.floatParameter);
		}
	}
}

/*
 * Extends the A* Pathfinding AIPath mover so that subscribers learn of each completed path and the
 * movement speed follows changes in the object's scale. Start launches a coroutine that every 0.1
 * s compares the current world scale with the last recorded one and rescales speed when it
 * changed.
 */
using QuateVia.game;
using UnityEngine;
using System.Collections;
using Pathfinding;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Seeker))]
public class AvatarAIPath : AIPath
{
	private Coroutine speedScaleUpdaterRoutine;
	private Vector3 previousScale = Vector3.one;
	private static readonly YieldInstruction speedScaleUpdateDelay = new WaitForSeconds(0.1f);
	
	public delegate void PathFinishedHandle(Path path);
	public event PathFinishedHandle PathFinishedListener;
	
	protected override void Start()
	{
		base.Start();
		
		if (speedScaleUpdaterRoutine == null)
		{
			StartCoroutine(UpdatePathSeekerSpeedScale());
		}
	}

	public override void OnPathComplete(Path _p)
	{
		base.OnPathComplete(_p);
		// Subscribers are told only about a non-null path, and only after the base class has
		// handled it.
		if (_p != null && PathFinishedListener != null)
		{
			PathFinishedListener(_p);
		}
	}

	private IEnumerator UpdatePathSeekerSpeedScale()
	{
		yield return speedScaleUpdateDelay;
		
		if ((previousScale - transform.lossyScale).sqrMagnitude > 0.001f)
		{
			// Example: previousScale starts at one, so if the scale grows to 2 the speed doubles
			// and the avatar covers proportionally more ground.
			this.speed *= transform.localScale.x / previousScale.x; //keep the scale proportional with the speed to avoid "teleporting"
			
			previousScale = transform.lossyScale;
		}

		// Starts a fresh run of this coroutine instead of looping, so the check repeats every 0.1
		// s while the component is active.
		speedScaleUpdaterRoutine = StartCoroutine(UpdatePathSeekerSpeedScale());
	}
}

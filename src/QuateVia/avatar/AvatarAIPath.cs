using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
	/// <summary>
	/// AI path for moving an avatar. On path completion, this will fire a PathFinishedListener with the path that finished.
	/// </summary>
	[RequireComponent(typeof(CharacterController)), RequireComponent(typeof(Seeker))]
	public class AvatarAIPath : AIPath 
	{
		public delegate void PathFinishedHandle ( Pathfinding.Path path );
		public event PathFinishedHandle PathFinishedListener;

		private static readonly YieldInstruction speedScaleUpdateDelay = new WaitForSeconds ( 0.1f ); // avoids extra GC from new'ing up a new WaitForSeconds every loop
		private Coroutine speedScaleUpdaterRoutine;
		private Vector3 previousScale = Vector3.one;

		protected override void Start()
		{
			base.Start();

			if ( speedScaleUpdaterRoutine == null )
			{
				StartCoroutine ( UpdatePathSeekerSpeedScale () );
			}
		}

		public override void OnPathComplete ( Pathfinding.Path _p )
		{
			base.OnPathComplete ( _p );

			// The listener runs after base handling. A null path is never passed on.
			if ( _p != null && PathFinishedListener != null )
			{
				PathFinishedListener ( _p );
			}

		}

		/// <summary>
		/// Polls every 0.1 s. Each pass starts the next one and stores it in
		/// speedScaleUpdaterRoutine.
		/// </summary>
		IEnumerator UpdatePathSeekerSpeedScale ()
		{
			yield return speedScaleUpdateDelay;

			if ( Vector3.SqrMagnitude ( previousScale - transform.lossyScale ) > 0.001f )
			{
				// Speed follows the x scale ratio only. For example, a scale going from 1 to 2
				// doubles the speed. Changes with a squared size of 0.001 or less are ignored.
				speed *= transform.lossyScale.x / previousScale.x;

				previousScale = transform.lossyScale;
			}

			speedScaleUpdaterRoutine = StartCoroutine ( UpdatePathSeekerSpeedScale () );
		}
	}
}

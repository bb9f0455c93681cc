using UnityEngine;

namespace GraphoGame.input
{
	/// <summary>One pointer (mouse or finger) as the TouchHandler sees it in a frame.</summary>
	public class Touch
	{
		/// <summary>
		/// Tells pointers apart, so the same finger can be followed from frame to frame.
		/// </summary>
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
		public bool mousePressed;

		public Touch(int fingerId, TouchPhase phase, Vector2 position, bool mousePressed)
		{
			this.fingerId = fingerId;
			this.phase = phase;
			this.position = position;
			this.mousePressed = mousePressed;
		}
	}
}

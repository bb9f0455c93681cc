/*
 * Callback types: no argument, a bool, or a GameObject.
 */
using UnityEngine;

namespace QuateVia
{
	public delegate void DefaultDelegate();

	public delegate void BoolDelegate(bool value);

	public delegate void DefaultGameObjectDelegate(GameObject gameObject);
}

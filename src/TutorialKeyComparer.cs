using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

/// <summary>
/// <see cref="IEqualityComparer{T}"/> implementation used to help <see cref="PlayerProgress"/> compare <see cref="TutorialKey"/>.
/// </summary>
public struct TutorialKeyComparer : IEqualityComparer<TutorialKey>
{
	///<inheritdoc cref="IEqualityComparer.Equals(object, object)"/>
	public bool Equals(TutorialKey x, TutorialKey y)
	{
		return x == y;
	}
	///<inheritdoc cref="IEqualityComparer.GetHashCode(object)"/>
	public int GetHashCode(TutorialKey obj)
	{
		// Equal keys share their integer value, so the hash always agrees with Equals.
		return (int)obj;
	}
}

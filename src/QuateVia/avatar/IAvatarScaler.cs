/*
 * Hook that adjusts a scale multiplier by ref for each body part, then is told when scaling has
 * finished.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	public interface IAvatarScaler
	{
		bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart);
		void OnAvatarScaleFinished();
	}
}

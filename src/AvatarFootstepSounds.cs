using QuateVia.avatar;
using QuateVia.ingame.digging;
using UnityEngine;

// Finds out whether there's an avatar and moves the footstep sounds onto its model.
public class AvatarFootstepSounds : MonoBehaviour
{
	[SerializeField]
	private DiggingGameSounds sounds;

	private void Start()
	{
		PlayerAvatar avatar = GetComponent<PlayerAvatar>();
		if (avatar != null)
		{
			// The copy on the model receives the clip's footstep events; the sounds reference must
			// be handed over before this one is destroyed.
			AvatarFootstepSounds tmpSounds = avatar.ModelInstance.AddComponent<AvatarFootstepSounds>();
			tmpSounds.sounds = sounds;
			Destroy(this);
		}
	}

	// Footstep sound events from mecanim clips
	public virtual void FootStepBegin(int stepId)
	{
		sounds.PlayFootstepSound(stepId);
	}

	public virtual void FootStep(int stepId)
	{
	}

	public virtual void FootStepEnd(int stepId)
	{
	}
}

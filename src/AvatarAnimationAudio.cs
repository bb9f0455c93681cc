/*
 * Plays footstep sounds when animation events call FootStepBegin. On an object that has a
 * PlayerAvatar, Start copies this component's clip settings onto a new copy of itself on the
 * avatar's model instance, then destroys itself. In normal mode the footstep clips are played in
 * turn, without overlapping the previous one, at a rate taken from the Animator's "Speed" value.
 * In giant mode the giant step clip plays on every call.
 */
using UnityEngine;
using QuateVia.levelselector.map;
using QuateVia.sound;

// Class needed to get Unity 4.2 sound events in case of the character have animation(s).
public class AvatarAnimationAudio : MonoBehaviour {

    public AudioClip[] footStepAudio;

    public AudioClip giantStepAudio;

    /// <summary>
    /// Index of the next footstep clip to play, wrapped by modulo in FootStepBegin.
    /// </summary>
    private int footStepIndex = 0;

    private MapScreen map;

    private static int AVATAR_ANIMATION_SPEED_FLOAT_ID = Animator.StringToHash("Speed");

    private Animator avatarAnimator;

    public bool playFootSteps = true;

    private PlayingSound lastPlayedSound;

	// Use this for initialization
	void Start ()
	{
	    PlayerAvatar playerAvatar = GetComponent<PlayerAvatar>();

        if (playerAvatar != null)
        {
            AvatarAnimationAudio animationAudio = playerAvatar.ModelInstance.AddComponent<AvatarAnimationAudio>();
            // The clips are copied one by one into a new array, so the new component does not
            // share this component's array.
            animationAudio.footStepAudio = new AudioClip[footStepAudio.Length];

            for (int audioCounter = 0; audioCounter < footStepAudio.Length; ++audioCounter)
            {
                animationAudio.footStepAudio[audioCounter] = footStepAudio[audioCounter];
            }
            animationAudio.giantStepAudio = giantStepAudio;
            animationAudio.playFootSteps = playFootSteps;

            // Destroy takes effect later in the frame, so the lines below still run on this
            // component.
            Destroy(this);
        }

        avatarAnimator = GetComponentInChildren<Animator>();
        map = FindObjectOfType(typeof(MapScreen)) as MapScreen;
	}

    public virtual void FootStep(int stepId)
    {

    }

    public virtual void FootStepEnd(int stepId)
    {

    }

    public virtual void FootStepBegin(int stepId)
    {
        if (playFootSteps == false || footStepAudio == null || footStepAudio.Length == 0)
            return;

        if (map == null || !map.GiantMode)
        {
            if (lastPlayedSound == null || !lastPlayedSound.isPlaying())
            {
                float speed = 1.0f;
                if (avatarAnimator != null)
                {
                    // Example: an Animator speed of 0.2 plays at 0.4, and 1.5 plays at 1.0.
                    speed = Mathf.Clamp(avatarAnimator.GetFloat(AVATAR_ANIMATION_SPEED_FLOAT_ID), 0.4f, 1.0f);
                }
                lastPlayedSound = SoundEngine.Instance.Play(footStepAudio[footStepIndex], speed);
                // With three clips the index runs 0, 1, 2, 0, and so on.
                footStepIndex = (footStepIndex + 1) % footStepAudio.Length;
            }
        }
        else
        {
            // This branch has no isPlaying check, so giant steps can overlap one another.
            lastPlayedSound = SoundEngine.Instance.Play(giantStepAudio);
        }
    }
}

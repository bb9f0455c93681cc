using QuateVia.player;
using QuateVia.Protobuf;
using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.avatar
{
	/// <summary>
	/// Scales the player's avatar, or its head, for some minutes of play (an avatar scaler card). Lives on the
	/// persistent object: in each module it scales the module's player avatar, as far as the module allows
	/// (IAvatarScaler), and it is kept in the player's progress (avatarScalerData) so that PlayerAvatar can restore
	/// it after a restart. When the time is up the avatar returns to its size and the module hears it. Destroying
	/// the scaler returns the avatar to its size at once.
	/// </summary>
	public class TimedAvatarScaler : MonoBehaviour
	{
		private ProtoTimedAvatarScaler data;
		private float remainingSeconds;
		private float transitionSeconds;
		private bool running;
		private bool ending;

		private Transform target;
		private Vector3 baseScale;

		private bool transitioning;
		private Vector3 transitionFrom;
		private Vector3 transitionTo;
		private float transitionTime;

		/// <summary>Whether size changes are animated (off while the inventory is open: they then happen at once).</summary>
		public bool DoTransitions { get; set; } = true;

		public ProtoTimedAvatarScaler ProtoData
		{
			set { data = value; }
		}

		private AvatarBodyPart BodyPart
		{
			get { return (AvatarBodyPart)data.avatarBodyPart; }
		}

		/// <summary>
		/// Starts scaling with the ProtoData set before; restoring (an effect of an earlier run, with the time
		/// that was left) scales the avatar at once.
		/// </summary>
		public void StartScaler(bool restoring)
		{
			// Restoring uses zero transition seconds, so the size is applied at once. Otherwise
			// the field's current value is reused.
			Begin(restoring ? 0f : transitionSeconds);
		}

		public void StartScaler(Vector3 scaleMul, float durationMinutes, AvatarBodyPart bodyPart, float transitionSeconds)
		{
			data = new ProtoTimedAvatarScaler();
			data.durationInMinutes = durationMinutes;
			data.targetScaleMul = new ProtoVector3(scaleMul.x, scaleMul.y, scaleMul.z);
			data.avatarBodyPart = (byte)bodyPart;
			Begin(transitionSeconds);
		}

		/// <summary>
		/// Stops a size change under way: finish sets the size it was heading to at once, otherwise the size stays.
		/// </summary>
		public void CancelTransitions(bool finish)
		{
			if (!transitioning)
				return;
			transitioning = false;
			// While ending, transitionTo is the base size, so the avatar is always put back and
			// the component removed.
			if ((finish || ending) && target != null)
				target.localScale = transitionTo;
			if (ending)
				Destroy(this);
		}

		private void Begin(float transitionSeconds)
		{
			this.transitionSeconds = transitionSeconds;
			// For example, 2.5 minutes gives 150 seconds.
			remainingSeconds = data.durationInMinutes * 60f;

			// The stored effect starts now with the time that is left, so a restore counts play time from here.
			Player player = PlayerHandler.CurrentPlayer;
			data.startTimeStamp = player.analysisData.TotalGameTimeSeconds;
			// Saved at once, so a restart can restore the effect with the start time set here.
			player.progress.SetSetting(ProgressID.avatarScalerData, data, DataChangeImportance.Normal);

			running = true;
			ApplyToAvatar(true);
		}

		private void Update()
		{
			if (!running)
				return;

			if (!ending)
			{
				// Paused time does not count against the duration. Transitions still advance
				// during a pause.
				if (!Game.Paused)
					remainingSeconds -= Time.deltaTime;
				if (remainingSeconds <= 0f)
				{
					EndScaler();
					return;
				}
				// A new module has a new avatar: it gets the size at once.
				if (target == null)
					ApplyToAvatar(false);
			}

			if (transitioning)
			{
				if (target == null)
				{
					transitioning = false;
				}
				else
				{
					transitionTime += Time.deltaTime;
					// A zero duration gives t = 1, so the size jumps. For example, 0.25 s into a
					// 0.5 s transition puts the scale halfway.
					float t = transitionSeconds > 0f ? Mathf.Clamp01(transitionTime / transitionSeconds) : 1f;
					target.localScale = Vector3.Lerp(transitionFrom, transitionTo, t);
					if (t >= 1f)
						transitioning = false;
				}
				// While ending, the component is removed as soon as the scale-back finishes.
				if (!transitioning && ending)
					Destroy(this);
			}
		}

		private void OnDestroy()
		{
			// ending stops a second reset and a second notice after EndScaler or
			// CancelTransitions.
			if (Game.Exited || ending)
				return;
			// Cancelled: back to normal size at once.
			ending = true;
			transitioning = false;
			if (target != null)
				target.localScale = baseScale;
			NotifyModuleFinished();
		}

		private void ApplyToAvatar(bool transition)
		{
			GameObject avatarObject = PlayerAvatar.FindActivePlayerAvatar();
			if (avatarObject == null)
				return;

			Transform scaled = avatarObject.transform;
			if (BodyPart == AvatarBodyPart.Head)
			{
				GameObject head = avatarObject.GetComponent<PlayerAvatar>().GetBone(AvatarSlot.head);
				if (head == null)
					return;
				scaled = head.transform;
			}

			Vector3 scaleMul = new Vector3(data.targetScaleMul.x, data.targetScaleMul.y, data.targetScaleMul.z);
			GameModule module = GameModule.FindModule();
			// The module may change scaleMul through ref, or refuse by returning false. Refusing
			// keeps the size as it is, but the timer still runs.
			if (module != null && !module.OnAvatarScale(ref scaleMul, BodyPart))
				scaleMul = Vector3.one;

			target = scaled;
			// The base size is read from the avatar as it is now, before scaling.
			baseScale = scaled.localScale;
			ScaleTo(Vector3.Scale(baseScale, scaleMul), transition);
		}

		private void EndScaler()
		{
			ending = true;
			// The saved setting is removed first, so a restart does not bring the effect back.
			PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);
			NotifyModuleFinished();

			// With no avatar to scale back, the component is removed at once. OnDestroy then
			// returns early because ending is set.
			if (target == null)
			{
				Destroy(this);
				return;
			}
			ScaleTo(baseScale, true);
			if (!transitioning)
				Destroy(this);
		}

		private void ScaleTo(Vector3 scale, bool transition)
		{
			// The change is animated only when asked for, when DoTransitions is on, and when the
			// duration is positive. Otherwise it is set at once.
			if (transition && DoTransitions && transitionSeconds > 0f)
			{
				transitionFrom = target.localScale;
				transitionTo = scale;
				transitionTime = 0f;
				transitioning = true;
			}
			else
			{
				target.localScale = scale;
				transitioning = false;
			}
		}

		private static void NotifyModuleFinished()
		{
			GameModule module = GameModule.FindModule();
			if (module != null)
				module.OnAvatarScaleFinished();
		}
	}
}

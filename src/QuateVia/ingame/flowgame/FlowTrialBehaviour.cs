/*
 * Reacts to the worm's state changes during a flow trial: when the worm finishes eating, it judges
 * the choice, plays a bubble or murky burst where the item was and retires the item; when the worm
 * goes back to idle, it clears the eaten item.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.adaptation;

namespace QuateVia.ingame.flowgame {
	public class FlowTrialBehaviour : BaseTrialBehaviour {
		FlowGame m_flowGameModule;

		[Header("FlowTrialBehaviour")]
		public GameObject murkyCloudBurstPrefab;
		public GameObject bubbleBurstPrefab;

		public Worm worm;
		public GameObject avatar;

		public bool wasCorrect {
			get;
			private set;
		}

		protected override void Awake() {
			defaultTrialDelay = 0.5f;

		    base.Awake();

			m_flowGameModule = baseModule as FlowGame;

			worm.stateHandler += HandleWormMovementFinishing;
		}

		void HandleWormMovementFinishing(Worm worm, Worm.WormState stateFrom, Worm.WormState stateTo) {
			// Ignores events from any worm other than the one this behaviour subscribed to.
			if (this.worm != worm) return;

			if (stateFrom == Worm.WormState.EATING && stateTo == Worm.WormState.EATEN) {
				m_flowGameModule.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED;

				var eatingTarget = worm.EatingTarget;
				if (eatingTarget == null) {
					return;
				}

				// Counts as correct for a target item, or for any item when no wrong-trial
				// feedback is configured.
				wasCorrect = eatingTarget.Item.isTarget || !feedback.HasWrongTrialFeedback;

				if (wasCorrect) {
					GameObject go = Object.Instantiate(bubbleBurstPrefab);
					// Kept inactive while positioned so the burst first appears at the item.
					go.SetActive(false);
					go.transform.position = eatingTarget.transform.position;
					go.SetActive(true);

					go.GetComponent<ParticleSystem>().Play();
					Destroy(go, go.GetComponent<ParticleSystem>().startLifetime);
				} else {
					GameObject go = Object.Instantiate(murkyCloudBurstPrefab);
					go.SetActive(false);
					go.transform.position = eatingTarget.transform.position;
					go.SetActive(true);

					go.GetComponent<ParticleSystem>().Play();
					Destroy(go, go.GetComponent<ParticleSystem>().startLifetime);
				}

				baseModule.itemBehaviour.DisableTrialItem(eatingTarget, 0.25f);
				
			} else if (stateFrom == Worm.WormState.EATEN && stateTo == Worm.WormState.IDLE) {
				worm.EatingTarget = null;
			}
		}
	}
}

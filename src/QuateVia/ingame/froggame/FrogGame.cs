using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.ingame.froggame
{
	/// <summary>
	/// Frog game: the trial items are flowers that each carry a bee. Picking a flower makes the frog eat its bee
	/// (a wrong one escapes). Between trials the flowers float away to the left with the ground and new ones come in from the right.
	/// </summary>
	public class FrogGame : BaseTrialGame
	{
		/// <summary>
		/// Index into frogSprites: IDLE is 0 and EAT is 1.
		/// </summary>
		public enum FrogFrames
		{
			IDLE,
			EAT
		}

		[Header("FrogGame")]
		[SerializeField]
		private SpriteRenderer frog;
		[SerializeField]
		private Sprite[] frogSprites = new Sprite[0];
		[SerializeField]
		private float beeEatSpeed = 3f;
		[SerializeField]
		private float scrollDuration = 1.5f;
		[SerializeField]
		private float backgroundScrollStep = 0.25f;

		public FrogFrames frogFrame = FrogFrames.IDLE;
		public List<Transform> beesBeingEaten = new List<Transform>();

		/// <summary>
		/// Flowers of the current trial.
		/// </summary>
		public List<GameObject> flowers = new List<GameObject>();

		/// <summary>
		/// Flowers of the previous trial, still on screen until the next trial moves them away.
		/// </summary>
		public List<GameObject> previousFlowers = new List<GameObject>();

		/// <summary>
		/// Collected once at Start. Objects created later are not scrolled.
		/// </summary>
		private ScriptGround[] grounds;
		private GroundAnimScript[] groundAnims;
		private MovingBackgroundMesh[] backgrounds;

		// The leaf and center colours of each flower as created, restored when the flower is used again.
		private Dictionary<GameObject, Color[]> flowerColors = new Dictionary<GameObject, Color[]>();

		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = new GameLevel("FrogGame");
			level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;

			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Start()
		{
			base.Start();

			grounds = FindObjectsOfType<ScriptGround>();
			groundAnims = FindObjectsOfType<GroundAnimScript>();
			backgrounds = FindObjectsOfType<MovingBackgroundMesh>();

			PlayLevelInstructionsAndStartTrial(0.2f);
		}

		protected override void Update()
		{
			base.Update();

			// Bees move toward the mouth and keep their own z. The loop runs backwards so RemoveAt
			// is safe. The frog goes back to IDLE when no bee is left.
			if (frogFrame == FrogFrames.EAT)
			{
				Vector3 mouth = frog.transform.position;
				for (int i = beesBeingEaten.Count - 1; i >= 0; i--)
				{
					Transform bee = beesBeingEaten[i];
					Vector3 target = new Vector3(mouth.x, mouth.y, bee.position.z);
					bee.position = Vector3.MoveTowards(bee.position, target, beeEatSpeed * Time.deltaTime);
					if (bee.position == target)
					{
						bee.gameObject.SetActive(false);
						beesBeingEaten.RemoveAt(i);
					}
				}

				if (beesBeingEaten.Count == 0)
				{
					frogFrame = FrogFrames.IDLE;
				}
			}

			// A frame with no sprite leaves the current sprite in place.
			if ((int)frogFrame < frogSprites.Length)
			{
				frog.sprite = frogSprites[(int)frogFrame];
			}
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			SetTrialInstruction();

			// Visible width of the orthographic camera. Size 5 with aspect 1.6 gives 16 units.
			float scrollDistance = Camera.main.orthographicSize * 2f * Camera.main.aspect;

			// The flowers of the previous trial float away to the left, out of the item pool so that the new trial does not take them...
			PositioningItemFactory itemFactory = trialItemFactory as PositioningItemFactory;
			List<GameObject> leavingFlowers = new List<GameObject>();
			for (int i = 0; i < previousFlowers.Count; i++)
			{
				GameObject flower = previousFlowers[i];
				// Inactive flowers are left where they are.
				if (flower.activeSelf)
				{
					flower.GetComponent<ScriptFlower>().MoveFlower(flower.transform.position + Vector3.left * scrollDistance, scrollDuration);
					// Removed before GenerateLineTrial so that a flower still leaving is not
					// reused.
					itemFactory.RemoveItemObject(flower.GetComponent<BaseTrialObject>());
					leavingFlowers.Add(flower);
				}
			}

			// ...while the new ones come in from the right.
			List<BaseTrialObject> trialObjects = itemFactory.GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked);
			for (int i = 0; i < trialObjects.Count; i++)
			{
				GameObject flower = trialObjects[i].gameObject;
				PrepareFlower(flower);

				Vector3 target = flower.transform.position;
				// Starts one screen width to the right and slides in over the same time as the
				// leaving flowers.
				flower.transform.position = target + Vector3.right * scrollDistance;
				flower.GetComponent<ScriptFlower>().MoveFlower(target, scrollDuration);
				flowers.Add(flower);
			}

			ScrollGround(scrollDistance);
			StartCoroutine(ScrollRoutine(leavingFlowers));

			return activeTrial.Items;
		}

		/// <summary>
		/// Makes a (possibly reused) flower clickable again, with its bee back in place and its colours as created.
		/// </summary>
		private void PrepareFlower(GameObject flower)
		{
			flower.GetComponent<Collider2D>().enabled = true;

			Transform bee = flower.transform.FindChild("Bee");
			bee.gameObject.SetActive(true);
			bee.localPosition = new Vector3(0f, 0f, bee.localPosition.z);
			flower.GetComponent<ScriptFlower>().StartBeeMovement();

			Material leaf = flower.GetComponent<Renderer>().material;
			Material center = flower.transform.FindChild("Center").GetComponent<Renderer>().material;
			Color[] colors;
			if (flowerColors.TryGetValue(flower, out colors))
			{
				leaf.SetColor("_Color", colors[0]);
				center.SetColor("_Color", colors[1]);
			}
			else
			{
				flowerColors[flower] = new Color[] { leaf.GetColor("_Color"), center.GetColor("_Color") };
			}
		}

		private void ScrollGround(float distance)
		{
			for (int i = 0; i < grounds.Length; i++)
			{
				grounds[i].MoveGround(grounds[i].transform.position + Vector3.left * distance, scrollDuration);
			}
			for (int i = 0; i < groundAnims.Length; i++)
			{
				float groundWidth = groundAnims[i].GetComponent<Renderer>().bounds.size.x;
				// Ground animations take the distance in ground widths: 16 units over a width of 8
				// gives 2.
				groundAnims[i].MoveGround(distance / groundWidth, scrollDuration);
			}
			for (int i = 0; i < backgrounds.Length; i++)
			{
				backgrounds[i].MoveGround(backgroundScrollStep, scrollDuration);
			}
		}

		/// <summary>
		/// Holds the trial until the flowers have moved, then removes the flowers that left.
		/// </summary>
		private IEnumerator ScrollRoutine(List<GameObject> leavingFlowers)
		{
			// PlayTrialEndAnimationRoutine waits on this flag, so a trial cannot end mid-scroll.
			trialBehaviour.trialAnimPlaying = true;
			yield return new WaitForSeconds(scrollDuration);

			for (int i = 0; i < leavingFlowers.Count; i++)
			{
				// Removed before Destroy so the dictionary holds no destroyed keys.
				flowerColors.Remove(leavingFlowers[i]);
				Destroy(leavingFlowers[i]);
			}
			trialBehaviour.trialAnimPlaying = false;
		}

		/// <summary>
		/// Plays while the frog eats the bee of the flower; the trial ends only after the bee is gone.
		/// </summary>
		public IEnumerator CorrectFlowerAnimRoutine(GameObject flower)
		{
			Transform bee = flower.transform.FindChild("Bee");

			trialBehaviour.trialAnimPlaying = true;
			// Update removes the bee from the list when it reaches the mouth.
			while (beesBeingEaten.Contains(bee))
			{
				yield return null;
			}
			trialBehaviour.trialAnimPlaying = false;
		}

		/// <summary>
		/// The frog misses: the bee of the flower escapes.
		/// </summary>
		public IEnumerator WrongFlowerAnimRoutine(GameObject flower)
		{
			Transform bee = flower.transform.FindChild("Bee");
			// Taking the bee out of the list stops Update pulling it to the mouth.
			beesBeingEaten.Remove(bee);
			flower.GetComponent<ScriptFlower>().BeeEscape();

			yield return new WaitForSeconds(GameSettings.defaultWaitAfterWrong);
		}
	}
}

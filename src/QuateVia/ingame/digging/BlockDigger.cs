/*
 * MoveThrough handles one step into a block group and chooses how to make it. It marks background
 * blocks dug, collects undug diggable blocks and notes the first rock, then hands off to Walk when
 * nothing is left to dig and to DigThrough otherwise. Both shift ground.Center by one cell and run
 * ProcessDiggingSteps while avatar and sound coroutines play alongside. The isDigging and
 * isWalking flags span these routines and are reported together by IsActive.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.digging
{
	// Moves the avatar and the scene through the ground by digging or walking,
	// and plays the obstacle animation when a rock is hit.
	public class BlockDigger : MonoBehaviour
	{
		private bool isDigging = false;
		private bool isWalking = false;
		[SerializeField]
		private Transform[] movableObjects;
		[SerializeField]
		private GameObject[] backgroundObjects;
		[SerializeField]
		private bool invertMoving = false;
		[SerializeField]
		private Blocks ground;
		[SerializeField]
		private DiggingGameAvatar avatar;
		[SerializeField]
		private DiggingGameSounds sounds;
		/// <summary>
		/// Counts downward digs made through DigThrough; after the second one the background
		/// objects are hidden.
		/// </summary>
		private int digDepthCounter = 0;
		[SerializeField]
		private float diggingDuration = 2.0F;
		[SerializeField]
		private float walkingDuration = 1.0F;

		public bool IsActive
		{
			get { return isDigging || isWalking; }
		}

		public float DiggingDuration
		{
			get { return diggingDuration; }
		}

		private void Awake()
		{
		}

		/// <summary>
		/// Holds isDigging for the whole bump, reveals the group's rock if it has one and waits for
		/// the avatar's obstacle animation; ground.Center is not changed.
		/// </summary>
		public IEnumerator HitObstacle(Transform blockGroup, DigStep direction)
		{
			isDigging = true;
			sounds.PlayClankSound();
			Camera.main.GetComponent<CameraShake>().Shake(0.5f, true);

			RockBlock rock = ground.GetBlock<RockBlock>(blockGroup);
			if (rock != null)
				rock.IsVisible = true;

			yield return StartCoroutine(avatar.HitObstacle(blockGroup, ground.Grid.BlockSize.x, ground.ItemBlockColor));
			isDigging = false;
		}

		/// <summary>
		/// Returns how far the scene moves for one step, opposite to the avatar's direction. With a
		/// 1 by 1 block size, Down gives (0, 1, 0), Left (1, 0, 0) and Right (-1, 0, 0);
		/// invertMoving negates the result and any other direction gives zero.
		/// </summary>
		private Vector3 GetWorldCoordinateOffset(DigStep direction)
		{
			Vector3 coordinateOffset = Vector3.zero;
			switch (direction)
			{
				case DigStep.Down:
					coordinateOffset = new Vector3(0, ground.Grid.BlockSize.y, 0);
					break;
				case DigStep.Left:
					coordinateOffset = new Vector3(ground.Grid.BlockSize.x, 0, 0);
					break;
				case DigStep.Right:
					coordinateOffset = new Vector3(-ground.Grid.BlockSize.x, 0, 0);
					break;
			}

			if (invertMoving)
			{
				coordinateOffset *= -1;
			}

			return coordinateOffset;
		}

		public IEnumerator MoveThrough(Transform blockGroup, DigStep direction, bool moveObjects = true)
		{
			// A call made while a dig or bump is running is logged and ends without moving.
			if (isDigging)
			{
				Debug.LogError("Already digging!");
				yield break;
			}

			isDigging = true;
			SpriteBlock obstacleBlock = null;
			List<DiggableBlock> blocksToDig = new List<DiggableBlock>();
			// Background blocks are marked dug before the choice below, so a Walk through this
			// group passes its wall check.
			for (int i = 0; i < blockGroup.childCount; i++)
			{
				Block block = blockGroup.GetChild(i).GetComponent<Block>();
				if (block is BackgroundBlock)
				{
					((BackgroundBlock)block).IsDigged = true;
				}
				else if (block is DiggableBlock)
				{
					DiggableBlock diggableBlock = (DiggableBlock)block;

					// Only the first rock found is remembered, whether or not it is already dug,
					// and it only matters when something is left to dig.
					if (obstacleBlock == null && diggableBlock is RockBlock)
					{
						obstacleBlock = (RockBlock)diggableBlock;
					}

					if (!diggableBlock.IsDigged)
					{
						diggableBlock.DiggingDirection = direction;
						blocksToDig.Add(diggableBlock);
					}
				}
			}

			if (blocksToDig.Count == 0)
			{
				yield return StartCoroutine(Walk(blockGroup, direction, moveObjects));
			}
			else
			{
				yield return StartCoroutine(DigThrough(blockGroup, direction, blocksToDig, obstacleBlock, moveObjects));
			}

			isDigging = false;
		}

		private IEnumerator DigThrough(Transform blockGroup, DigStep direction, IList<DiggableBlock> blocksToDig, SpriteBlock obstacleBlock, bool moveObjects = true)
		{
			// The grid centre moves first: Down adds one row, while Left and Right subtract or add
			// one column.
			switch (direction)
			{
				case DigStep.Down:
					ground.Center = new BlockGrid.Coordinate(ground.Center.row + 1, ground.Center.column);
					digDepthCounter += 1;
					break;
				case DigStep.Left:
					ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column - 1);
					break;
				case DigStep.Right:
					ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column + 1);
					break;
			}

			Vector3 positionOffset = GetWorldCoordinateOffset(direction);

			List<Coroutine> routines = new List<Coroutine>();

			if (obstacleBlock == null)
			{
				routines.Add(StartCoroutine(sounds.PlayDirtDiggingSound(diggingDuration)));
				routines.Add(StartCoroutine(avatar.DigDirt(direction, diggingDuration, positionOffset.magnitude)));
			}
			else
			{
				routines.Add(StartCoroutine(sounds.PlayRockDiggingSound(diggingDuration)));
				routines.Add(StartCoroutine(avatar.DigRock(blockGroup, direction, diggingDuration, positionOffset.magnitude, obstacleBlock.CurrentRenderer.color)));
			}

			// The block and scene tween runs while the sound and avatar routines proceed in
			// parallel; those routines are awaited afterwards, so the step ends only when all of
			// them have finished.
			yield return StartCoroutine(ProcessDiggingSteps(blocksToDig, positionOffset, diggingDuration, moveObjects));

			foreach (var routine in routines)
			{
				yield return routine;
			}

			// When digDepthCounter reaches 2 on a downward dig, every background object is
			// deactivated; checking only the first one's activeSelf limits this to one time.
			if (direction == DigStep.Down && digDepthCounter > 1 && backgroundObjects[0].activeSelf)
			{
				foreach (GameObject go in backgroundObjects)
				{
					go.SetActive(false);
				}
			}
		}

		public IEnumerator Walk(Transform blockGroup, DigStep direction, bool moveObjects = true)
		{
			isWalking = true;
			BackgroundBlock block = ground.GetBlock<BackgroundBlock>(blockGroup);
			// Walking needs a dug background block in the group and a sideways direction; Down
			// throws.
			if (!block.IsDigged)
				throw new System.InvalidOperationException("Unable to walk through a wall!");

			switch (direction)
			{
				case DigStep.Down:
					throw new System.InvalidOperationException("Cannot walk downwards!");
				case DigStep.Left:
					ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column - 1);
					break;
				case DigStep.Right:
					ground.Center = new BlockGrid.Coordinate(ground.Center.row, ground.Center.column + 1);
					break;
			}

			Coroutine walkingRoutine = StartCoroutine(avatar.Walk(direction, walkingDuration));

			Vector3 positionOffset = GetWorldCoordinateOffset(direction);
			// Passing null blocks makes the tween move the scene without changing any digging
			// progress.
			yield return StartCoroutine(ProcessDiggingSteps(null, positionOffset, walkingDuration, moveObjects));
			yield return walkingRoutine;
			isWalking = false;
		}

		/// <summary>
		/// Records each movable object's start position, then lets a GoKitLite custom action call
		/// the step handler over the duration and polls the tween id each frame until it ends. Each
		/// object is placed by Lerp between its start and start plus offset; for example, start (2,
		/// 0, 0), offset (0, 1, 0) and step 0.5 give (2, 0.5, 0).
		/// </summary>
		private IEnumerator ProcessDiggingSteps(IList<DiggableBlock> blocksToDig, Vector3 positionOffset, float duration, bool moveObjects)
		{
			Dictionary<Transform, Vector3> startingPositions = new Dictionary<Transform, Vector3>();
			foreach (var obj in movableObjects)
			{
				startingPositions.Add(obj, obj.position);
			}

			System.Action<Transform, float> stepHandler = (trans, step) =>
			{
				if (blocksToDig != null)
				{
					for (int i = 0; i < blocksToDig.Count; ++i)
					{
						blocksToDig[i].DiggingProgress = step;
					}
				}

				if (moveObjects)
				{
					foreach (var obj in movableObjects)
					{
						Vector3 startingPoint = startingPositions[obj];
						obj.position = Vector3.Lerp(startingPoint, startingPoint + positionOffset, step);
					}
				}
			};

			int tweenId = GoKitLite.instance.customAction(this.transform, duration, stepHandler).getId();
			while (GoKitLite.instance.isTweenActive(tweenId))
			{
				yield return null;
			}
		}
	}
}

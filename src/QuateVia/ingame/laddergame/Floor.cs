using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.ingame.wordtrainer;

namespace QuateVia.ingame.laddergame
{
	/// <summary>
	/// Floor building class that handles the creation of floors in ladder game.
	/// </summary>
	public class Floor : MonoBehaviour
	{
		/// <summary>
		/// The height of the floor in game units.
		/// </summary>
		public const float logicalHeight = 2f / 3f;
		/// <summary>
		/// Walls are created in InitFloor and freed in Clear.
		/// </summary>
		GameObject wallLeft;
		GameObject wallRight;
		
		/// <summary>
		/// GameObject reference to the floor shapes main plank.
		/// </summary>
		[HideInInspector]
		public GameObject floor;

		/// <summary>
		/// Ladders on the floor.
		/// </summary>
		public IList<GameObject> ladders;

		/// <summary>
		/// Flag telling that the floor is last floor.
		/// </summary>
		protected bool lastFloor;
		
		protected uint ladderCount;

		protected int floorId = -1;

		public int FloorId { 
			get { 
				return floorId;
			} 
			set { 
				floorId = value;
			}
		}

		public uint LadderCount {
			get {
				return ladderCount;
			}
			set {
				ladderCount = value;
			}
		}

		public bool IsLastFloor {
			get {
				return lastFloor;
			}
			set {
				lastFloor = value;
			}
		}

		public bool IsInitialized { get; private set; }

		public TrialResources trialResources { get; set; }
		
		void Awake()
		{
			// The floor stays inactive until InitFloor activates it and builds its parts.
			ladders = new List<GameObject>();
			//all floor calculations are done when gameobject is in the scene.
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Clears the floor completely and frees its walls, plank and ladders.
		/// </summary>
		public void Clear()
		{
			trialResources.Free(this.wallLeft);
			trialResources.Free(this.wallRight);
			// The resize handler is detached before the plank is freed, so it does not stay
			// attached to the freed plank.
			if (this.floor != null) this.floor.GetComponent<GameObjectResolutionChangeListener>().EventHandler -= HandleFloorResize;
			trialResources.Free(this.floor);
			this.wallLeft = null;
			this.wallRight = null;
			this.floor = null;

			for (int i = 0; i < ladders.Count; ++i)
			{
				trialResources.Free(ladders[i]);
			}
			ladders.Clear();

			// Clear leaves the floor ready for InitFloor to run again.
			IsInitialized = false;
		}

		/// <summary>
		/// Sets the logical size by scaling the GameObject.
		/// If both dimensions are zero, nothing is done. 
		/// In case only one of them is 0, we can keep the aspect ratio.
		/// </summary>
		/// <param name="go">GameObject to be scaled</param>
		/// <param name="newSize">Size.</param>
		/// <param name="keepAspectRatio">If set to <c>true</c> keep aspect ratio.</param>
		public static void SetLogicalSize(GameObject go, Vector2 newSize, bool keepAspectRatio = true)
		{
			Renderer r = go.GetComponent<Renderer>();

			if(r != null)
			{
				Vector3 size = r.bounds.size;
				// New scale = current scale × target size / current size. For example, a scale of
				// 1, a bounds height of 0.5 and a target of 2/3 give 1.333. A zero target gives 0
				// here, and that value is replaced below.
				float scaleX = go.transform.localScale.x * (newSize.x/size.x);
				float scaleY = go.transform.localScale.y * (newSize.y/size.y);
				
				if(newSize.x == 0)
				{
					if(newSize.y == 0)
					{
						return;
					}

					if(keepAspectRatio)
					{
						// Using one factor for both axes keeps the proportions.
						scaleX = scaleY;
					}
					else
					{
						scaleX = 1;
					}

				}
				else if(newSize.y == 0)
				{
					if(keepAspectRatio)
					{
						scaleY = scaleX;
					}
					else
					{
						scaleY = 1;
					}

				}

				go.SetScaleX(scaleX);
				go.SetScaleY(scaleY);
			}

		}

		private void HandleFloorResize(GameObject floor, float oldAr, float newAr)
		{
			Vector3 scale = floor.transform.localScale;
			
			// Only the width follows the aspect-ratio change. For example, going from 4/3 to 16/9
			// multiplies the x scale by 1.333.
			scale.x = scale.x * newAr / oldAr;

			floor.transform.localScale = scale;
		}

		/// <summary>
		/// Initializes the floor. It creates walls on floor sides and also the floor itself. Floor is "logically" at height zero, and thus ladders are located at height
		/// -logicalHeight / 2. Ladders have an offset of LadderArea.logicalHeight + ladder calculated size. This way ladders can collide with monster and child, but not walls or everything else
		/// Ladders are placed at the center formed with ladder and ladder offset areas around the wall, alligned at horizontal area.
		/// </summary>
		public void InitFloor() {
			gameObject.SetActive(true);

			this.wallLeft = this.trialResources.CreateWall(IsLastFloor ? TrialResources.WallType.WallTopLeft : TrialResources.WallType.WallLeft, transform);
			this.wallRight = this.trialResources.CreateWall(IsLastFloor ? TrialResources.WallType.WallTopRight : TrialResources.WallType.WallRight, transform);
			
			this.wallLeft.SetObjectLayer(ObjectLayer.ForbiddenArea);
			this.wallRight.SetObjectLayer(ObjectLayer.ForbiddenArea);

			// Walls on the last floor are half the normal floor height.
			SetLogicalSize(this.wallLeft, new Vector3(0, logicalHeight * (IsLastFloor ? 0.5f : 1.0f)));
			SetLogicalSize(this.wallRight, new Vector3(0, logicalHeight * (IsLastFloor ? 0.5f : 1.0f)));
			this.wallLeft.SetLogicalPosition(-1f, 0);
			this.wallRight.SetLogicalPosition(1f, 0);
			// z order used by this floor: ladders at -0.01, walls at -0.001, plank at +0.001.
			this.wallLeft.transform.Translate(new Vector3(0,0,-0.001f));
			this.wallRight.transform.Translate(new Vector3(0,0,-0.001f));
			
			
			
			
			this.floor = this.trialResources.CreateFloor(transform);
			this.floor.SetObjectLayer(ObjectLayer.ForbiddenArea);
			SetLogicalSize (this.floor, new Vector2 (0, 2f / 15f));
			float width = 1.95f;
			// The plank is stretched to 1.95 wide after its height was set, so its proportions are
			// not kept.
			this.floor.SetScaleX (width / this.floor.GetLogicalWidth ());
			// Places the plank so its top edge sits at 1/3. With a height of 2/15, the centre is
			// at 4/15.
			this.floor.SetLogicalPositionY (1f/3f - this.floor.GetLogicalHeight ()*0.5f);
			this.floor.transform.Translate (new Vector3(0,0,0.001f));
			
			GameObjectResolutionChangeListener listener = this.floor.GetComponent<GameObjectResolutionChangeListener>();
			listener.EventHandler += new GameObjectResolutionChangeHandler(HandleFloorResize);

			//ladders
			if (!IsLastFloor) {
				float xOffset = 0.5f;
				// The last floor never gets ladders.
				for (int i = 1; i <= this.LadderCount; ++i) {
					GameObject ladder = this.trialResources.CreateLadder(transform);
					ladder.transform.parent = this.transform;
					ladder.SetObjectLayer(ObjectLayer.ForbiddenArea);

					SetLogicalSize (ladder, new Vector2(0, 0.8000001f));
					ladder.SetLogicalPositionY (this.floor.GetLogicalHeight () * -1.25f);
					float logicalWidth = ladder.GetLogicalWidth();
					// Centres a row of LadderCount ladders of width w with 0.5 gaps around x = 0.
					// For example, with w = 0.2 and two ladders, the centres are at -0.35 and
					// 0.35.
					float posX = (LadderCount * (logicalWidth + xOffset) - xOffset) * -0.5f +
					             logicalWidth * 0.5f + (logicalWidth + xOffset) * (i - 1);
					ladder.SetLogicalPositionX(posX);
					ladder.transform.Translate(new Vector3(0,0,-0.01f));
					ladders.Add(ladder);
				}
			}

			IsInitialized = true;
		}
	}	
}

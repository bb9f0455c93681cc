/*
 * Runs the map-style level selector: it restores saved map progress, scrolls the map to the newest
 * level batch, reveals new levels, and moves the player avatar along paths toward clicked grid
 * cells or pawns. Start subscribes to level-creator and inventory events, then runs InitializeGame
 * as a coroutine that loads saved levels, creates the next batch when needed, plays its appearance
 * and finally re-enables input. Clicks on the scroll surface or on pawns start movement coroutines
 * that disable input, walk the avatar, save progress and, for level pawns, zoom in and activate
 * the level. Map progress is written through SaveLevels, either right away or after a delay that
 * later calls cancel and restart. The static Instance, lastCointCount and UseCardQueue carry state
 * between this screen and other modules or scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Prime31.GoKitLite;
using QuateVia.player;
using QuateVia.game;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.ui.menus;
using QuateVia.sound;
using QuateVia.treasure;
using QuateVia.levels;
using QuateVia.ingame;
using Pathfinding;

namespace QuateVia.levelselector.map {
    /// <summary>
    /// Registers itself with the grid as an observer, so Notify is called when the grid changes,
    /// and it unregisters in OnDestroy.
    /// </summary>
    public class MapScreen : BaseLevelSelector, IObserver {

        /// <summary>
        /// Coin total when the player last left or returned to the map; it is static so it survives
        /// scene reloads, and UpdateReceivedCoinCount shows the difference from the current total.
        /// </summary>
        protected static int lastCointCount;

        private const float DEFAULT_SAVE_LEVEL_DELAY = 3f;

        /// <summary>
        /// Number of columns the map scrolls to right away in InitializeGame, before the saved
        /// levels are loaded.
        /// </summary>
        private const int SCROLL_EXTRA_COLUMNS = 10;
        /// <summary>
        /// Divisor in ScrollTo's decorator fade: a decorator at the bar's left edge has alpha 0,
        /// and one 1 world unit or more to the left of it has alpha 1.
        /// </summary>
        private const float SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS = 1f;

        /// <summary>
        /// Decorators with a rigidbody mass above this value count as heavy; only those switch
        /// between kinematic and dynamic in UpdateDecoratorColliders.
        /// </summary>
        private const float MASS_LIMIT_OF_HEAVY_DECORATOR = 1.0f;

		private GameObject menuButton;
		internal GameObject inventoryButton;
		internal GameObject avatarButton;

        public static bool LinePathsToLevels = false;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; if two screens exist, the most recently awakened
        /// one wins after a warning.
        /// </summary>
        public static MapScreen Instance {
            get;
            private set;
        }

        private IEnumerator delayedSaveLevelRoutine = null;

        /// <summary>
        /// A card queued from outside the map; InitializeGame reads it once, sets it back to null
        /// and plays it through UseCard after the level batch has appeared.
        /// </summary>
        public static Card UseCardQueue {
            private get;
            set;
        }

        private bool _giantMode = false;
        public bool GiantMode {
            get {
                return _giantMode;
            }
            // Decorator colliders are refreshed only when the value actually changes, so assigning
            // the same mode twice does no work.
            private set {
                if (_giantMode != value) {
                    _giantMode = value;
                    UpdateDecoratorColliders();
                }
            }
        }

        public bool AnimatingCard {
            get;
            private set;
        }

        /// <summary>
        /// Heavy decorators that are saved with the map become dynamic while the avatar is giant,
        /// so it can push them, and turn kinematic again otherwise. Light or unsaved decorators and
        /// those without a rigidbody are left as they are.
        /// </summary>
        private void UpdateDecoratorColliders() {
            IList<MapPawn> decoratorPawns = this.levelCreator.AllDecoratorPawns;
            foreach (MapPawn pawn in decoratorPawns) {
                if (pawn.ShouldSave) {
                    var body = pawn.GetComponentInChildren<Rigidbody>();
                    if (body != null) {
                        if (body.mass > MASS_LIMIT_OF_HEAVY_DECORATOR) {
                            body.isKinematic = !this.GiantMode;
                        }
                    }
                }
            }
        }

        [Header("MapLevelSelector")]

        [SerializeField]
        internal InventoryActivator inventoryActivator;

        /// <summary>
        /// Foot bones and the particle objects that follow them; InitializeFootstepEffects sets
        /// them, and MovePlayerAlong uses both particle objects without null checks.
        /// </summary>
        private Transform leftFoot;
        private Transform rightFoot;
        private GameObject leftFootParticles;
        private GameObject rightFootParticles;

        /// <summary>
        /// True while MovePlayerAlong runs; HandleScrollClicked ignores new movement clicks until
        /// it clears.
        /// </summary>
        private bool avatarIsMoving = false;

        public InventoryHandler inventory;
        public Transform playerPawn;
        public Camera scrollCamera;
        public ZoomFill zoom;
        public Scroll scroll;
        public Grid grid;
        public MapCard spinningMapCard;
        public MapLevelCreator levelCreator;
        public CoinCounterNew coinCounter;
        public GameObject coinCountChangeIndicator;
        public Transform coinCounterPosition;
        public AudioClip cardUseAudio;
        public GameObject footstepParticlePrefab;
        public ParticleSystem clickEffectEmitter;

        /// <summary>
        /// Setting this switches all map interaction at once: scroll clicks, the menu, inventory,
        /// avatar and revert-scale buttons, and every level and misc pawn of the last level batch.
        /// It needs the buttons found in Awake and revertAvatarScaleButton to be assigned; a
        /// missing one makes the setter throw.
        /// </summary>
        private bool enableInputs = true;
		public bool EnableInputs {
			get {
				return this.enableInputs;
			}
			set {
                scroll.gameObject.SetClickable(value);
				this.enableInputs = value;

				this.menuButton.GetComponent<Button>().interactable = value;
				this.menuButton.GetComponent<OpenMenu>().enabled = value;
				this.menuButton.GetComponent<ClickOnEsc>().enabled = value;
                
				this.inventoryButton.GetComponent<Button>().interactable = value;
				this.avatarButton.GetComponent<Button>().interactable = value;
				this.revertAvatarScaleButton.GetComponent<Button>().interactable = value;

                if (this.levelCreator.LastLevel != null) {
                    foreach (var item in this.levelCreator.LastLevel.levels.Pawns) {
                        item.gameObject.SetClickable(value);
                    }
                    foreach (var item in this.levelCreator.LastLevel.misc.Pawns) {
                        item.gameObject.SetClickable(value);
					}
                }
			}
		}

		public GameObject revertAvatarScaleButton;

        /// <summary>
        /// Unregisters from the grid, stops all GoKitLite tweens, and clears the tutorial pause so
        /// that none of it outlives the map scene.
        /// </summary>
        private void OnDestroy() {
            if (this.grid != null) {
                this.grid.Unregister(this);
            }

            if (GoKitLite.instance != null)
            {
                GoKitLite.instance.stopAllTweens();
            }

            Game.SetPaused(false, PauseCause.Tutorial);

            MapScreen.Instance = null;
        }
        
		#region Awake, Start, OnDestroy

		/// <summary>
		/// Buttons are looked up under a scene object named "Buttons"; Start and EnableInputs rely
		/// on them being found.
		/// </summary>
		private void Awake() {
            this.AnimatingCard = false;
			this.menuButton = FindButton("MenuButton");
			this.inventoryButton = FindButton("InventoryButton");
			this.avatarButton = FindButton("AvatarButton");
            this.coinCounter.CanAnimate = false;

            if (Instance != null)
            {
                Debug.LogWarning("Two MapScreen instances alive!");
            }

            Instance = this;
		}

        /// <summary>
        /// Prefab name of a treasure chest to place on the map; Start sets it only for a player
        /// without the hasPlayed setting, and an empty or null value means no chest.
        /// </summary>
        private string treasureChestName;

        /// <summary>
        /// A first-time player gets the configured starting coins, when above zero, and the
        /// starting treasure chest before the base class starts. Event subscriptions come before
        /// InitializeGame, so pawn selections and card events raised while the map sets up are
        /// already handled.
        /// </summary>
        protected override void Start() {
            if (!PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.hasPlayed, false)) {
                if (QuateVia.game.GameSettings.newPlayerReward.initialCoins > 0) {
                    PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(QuateVia.game.GameSettings.newPlayerReward.initialCoins);
                }
                this.treasureChestName = QuateVia.game.GameSettings.newPlayerReward.initialTreasureChestPrefab;
            }
            Game.SetPaused(false, PauseCause.Tutorial);

            base.Start();
            
            this.grid.Register(this);
            this.grid.anchorOffset += new Vector3(0f, 0f, 0f);

			this.UpdateGridCellSize();

            this.levelCreator.LevelSelectedListeners += this.HandlePawnSelected;
            this.inventory.CardChangedListeners += this.HandleCardChanged;
            this.inventory.CardActivatedListeners += this.HandleCardActivated;

            if (inventoryActivator == null) {
                inventoryActivator = this.inventoryButton.GetComponent<InventoryActivator>();
            }

            scroll.gameObject.AddEventListener<MouseClickedEvent>(HandleScrollClicked);

            this.StartCoroutine(InitializeGame());
        }

        /// <summary>
        /// Returns null both when the "Buttons" parent is missing, which also logs an error, and
        /// when it has no direct child with the given name.
        /// </summary>
        private GameObject FindButton(string name) {
			GameObject buttons = GameObject.Find("Buttons");
			if(!buttons) {
				Debug.LogError("Expecting to find Buttons-game object containing the Exit etc. buttons!");
				return null;
			}
			Transform button = buttons.transform.Find(name);
			if(button) {
				return button.gameObject;
			}
			return null;
		}

		#endregion

        #region Basic module functions
		/// <summary>
		/// Saves map progress and clears the shop queue before the base class leaves the module.
		/// </summary>
		public override bool ExitModule() {
            this.SaveLevels();
            MapLevelCreator.ResetShopQueue();
			return base.ExitModule();
		}

		

        /// <summary>
        /// The close handler is added here and removes itself in MenusClosed, so each opened menu
        /// restores input and unpauses exactly once.
        /// </summary>
        public void OpenMenu() {
			MenuManager.Instance.OnLeavingMenusListener += this.MenusClosed;
            this.EnableInputs = false;
            Game.SetPaused(true, PauseCause.Menu);
        }

		private void MenusClosed(GameObject lastMenu) {
			MenuManager.Instance.OnLeavingMenusListener -= this.MenusClosed;
            this.EnableInputs = true;
            Game.SetPaused(false, PauseCause.Menu);

		}
		#endregion

		#region Inventory

        /// <summary>
        /// Plays a map card: any card already shown on the spinning card holder is destroyed, and a
        /// new instance of the given card is placed under it. Input is off while PlayCard runs,
        /// avatar buttons are refreshed after it, and progress is saved DEFAULT_SAVE_LEVEL_DELAY
        /// seconds later unless another delayed save restarts the timer. AnimatingCard is true for
        /// the whole run.
        /// </summary>
        private IEnumerator UseCard(Card card) {
            this.AnimatingCard = true;
            this.StopDelayedSaveLevels();

            if (Game.IsDebugBuild) {
                Debug.Log("Card \"" + card.name + "\" is selected");
            }

            if (this.spinningMapCard.Card != null) {
                Destroy(this.spinningMapCard.Card.gameObject);
                this.spinningMapCard.Card = null;
            }
            this.spinningMapCard.gameObject.SetActive(true);
            this.spinningMapCard.Card = Instantiate<Card>(card);
            this.spinningMapCard.Card.transform.SetParent(this.spinningMapCard.transform, false);

            if (this.cardUseAudio != null) {
                SoundEngine.Instance.Play(this.cardUseAudio);
            }

            this.EnableInputs = false;
            yield return this.StartCoroutine(this.spinningMapCard.PlayCard());
            this.EnableInputs = true;

            AvatarButtonManager.UpdateButtonsAvailability();

            this.DelayedSaveLevels(DEFAULT_SAVE_LEVEL_DELAY);

            this.AnimatingCard = false;
        }

		/// <summary>
		/// Only MAP-category cards are played on the map; the inventory closes first so the card
		/// animation is not covered.
		/// </summary>
		private void HandleCardActivated(Card card) {
            if (card.Category == CardCategory.MAP) {
                this.inventoryActivator.CloseInventory();

                this.StartCoroutine(this.UseCard(card));
            }
        }

		/// <summary>
		/// Card selection is allowed only for a non-null card that can be used and is of MAP or
		/// INVENTORY category; any other case, null included, turns it off.
		/// </summary>
		private void HandleCardChanged(Card card) {
			bool showMapCard = false;
			if (card != null && card.CanUse()) {
				showMapCard = card.Category == CardCategory.MAP || card.Category == CardCategory.INVENTORY;
			}

            this.inventory.selectedCard.EnableSelecting = showMapCard;
		}

		#endregion

		#region Level Management and Creation

        /// <summary>
        /// Places the avatar at its saved grid position. With none saved it uses the middle row,
        /// rounded down, and column 0; for example 7 rows give row 3. When the last saved batch has
        /// a selected pawn whose id matches the last finished level's name, that batch is marked
        /// finished before the level creator builds the map from the progress list.
        /// </summary>
        private void LoadLevels() {
            var defaultPlayerPosition = new Grid.Coordinate(Mathf.FloorToInt(this.grid.rows / 2f), 0);
            CoordinateReader.SetCoordinates(this.playerPawn, PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.mapScreenPlayerPosition, defaultPlayerPosition));
            this.playerPawn.GetComponentInChildren<AvatarMovementMonitor>().ResetMonitor();

            List<MapLevelProgress> progress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.mapScreenProgress, new List<MapLevelProgress>());

            if (progress.Count > 0) {
                MapLevelProgress lastProgress = progress.Last();
                if (lastProgress.SelectedLevelPawn.HasValue) {
                    var lastFinishedLevelInfo = GameHandler.Instance.UseLastFinishedLevelInfo();
                    if (lastFinishedLevelInfo != null) {
                        if (lastProgress.SelectedLevelPawn.Value.id == lastFinishedLevelInfo.levelName) {
                            lastProgress.IsFinished = true;
                        }
                    }
                }
            }

            this.levelCreator.LoadLevels(progress);
        }

        /// <summary>
        /// Saves only the last two level batches and the avatar's grid position, without triggering
        /// a server save.
        /// </summary>
        public void SaveLevels() {
            Grid.Coordinate playerPos = CoordinateReader.GetCoordinates(this.playerPawn);
            // Skip(max(0, count - 2)).Take(2) keeps the newest two batches; with 5 batches it
            // skips 3, and with 1 batch it keeps just that one.
            List<MapLevelProgress> progress = this.levelCreator.GetProgress().Skip(Math.Max(0, this.levelCreator.levelBatches.Count - 2)).Take(2).ToList();

            // Once the oldest kept batch starts at column 1000 or later, all saved columns are
            // shifted so that batch starts at 0. For example, first column 1200, last column 1230
            // and avatar column 1215 are stored as 0, 30 and 15.
            if (progress.Count > 0 && progress[0].areaFirstColumn >= 1000) {
                int firstColumn = progress[0].areaFirstColumn;
                foreach (var levelProgress in progress) {
                    levelProgress.areaFirstColumn -= firstColumn;
                    levelProgress.areaLastColumn -= firstColumn;
                    var pawnArrays = new List<MapLevelProgress.Pawn[]>(){ levelProgress.levelPawns, levelProgress.decoratorPawns };
                    foreach (var pawnArray in pawnArrays) {
                        for (int i = 0; i < pawnArray.Length; i++) {
                            var pawn = pawnArray[i];
                            // Pawn is rebuilt with the shifted column and then written back into
                            // the array, so the shift applies to the stored pawn entries
                            // themselves.
                            pawnArray[i] = new MapLevelProgress.Pawn { id = pawn.id, row = pawn.row, column = pawn.column - firstColumn, module = pawn.module };
                        }
                    }
                }

                playerPos.Column -= firstColumn;
            }

            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenProgress, progress, DataChangeImportance.DoesNotTriggerSaveToServer);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenPlayerPosition, playerPos, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        /// <summary>
        /// Cell size is derived from the scroll bar's height, so grid rows always fill the visible
        /// bar vertically.
        /// </summary>
        private void UpdateGridCellSize() {
            this.grid.cellSize = this.grid.CellSizeForHeight(this.scroll.BarBounds.size.y);
        }

        /// <summary>
        /// Resizes the A* grid graph to the map's rows and at most 50 columns, using the grid's
        /// cell width as node size, then rescans it. The center is placed so the graph's right edge
        /// lines up with the grid's right edge: with a grid right edge at x = 100, width 50 and
        /// node size 1, the center is 75 and the graph covers 50 to 100.
        /// </summary>
        private void UpdatePathFinder() {
            var bounds = grid.GetBoundsWithoutMargins();
            GridGraph graph =  AstarPath.active.astarData.gridGraph;
            graph.width = Mathf.Min(grid.columns, 50);
            graph.depth = grid.rows;
            graph.nodeSize = grid.cellSize.x;

            graph.center = new Vector3(bounds.center.x + bounds.extents.x - (graph.width * graph.nodeSize) * 0.5f, bounds.center.y, bounds.center.z);
            graph.UpdateSizeFromWidthDepth();
            graph.active.Scan();
        }

        /// <summary>
        /// Only changes from the observed grid are handled; they refresh the cell size first, then
        /// the path graph that depends on it.
        /// </summary>
        public void Notify(UnityEngine.Object sender) {
            if (sender == this.grid) {
                this.UpdateGridCellSize();
                this.UpdatePathFinder();
            }
        }

        /// <summary>
        /// Giant mode is on only when the whole body is scaled up on all three axes; for example a
        /// scale of (2, 2, 0.9) leaves it off. Returns true in every case.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
			if(Game.IsDebugBuild) ErrorLog.LogInfo("OnAvatarScale: " + scaleMul + ", body part: " + bodyPart);
			
			// Map only reacts to body bigger than the scale ratio
            this.GiantMode = bodyPart == AvatarBodyPart.Body && scaleMul.x > 1f && scaleMul.y > 1f && scaleMul.z > 1f;
            if (this.revertAvatarScaleButton != null) {
                this.revertAvatarScaleButton.GetComponent<RevertAvatarScale>().SelectScalerSprite(bodyPart, scaleMul);
                this.revertAvatarScaleButton.SetActive(true);
            }
			
			return true;
        }

        /// <summary>
        /// Ends giant mode, which makes heavy decorators kinematic again, and hides the
        /// revert-scale button.
        /// </summary>
        public override void OnAvatarScaleFinished()
        {
			if(Game.IsDebugBuild) ErrorLog.LogInfo("OnAvatarScaleFinished");
            this.GiantMode = false;
            if (this.revertAvatarScaleButton != null) {
                this.revertAvatarScaleButton.SetActive(false);
            }
        }

        #endregion

        #region Movement and pawn selection

        /// <summary>
        /// A null batch finishes at once; otherwise the scroll target is the batch's last column.
        /// </summary>
        private IEnumerator ScrollTo(MapLevelBatch level, bool animate = false) {
            if (level == null) {
                yield break;
            }

            yield return this.StartCoroutine(this.ScrollTo(level.lastColumn, animate));
        }

        /// <summary>
        /// Scrolls so that the given column's center is the scroll target: column 10 with a cell
        /// width of 2 gives a distance of 21. Input is off while scrolling and is restored to its
        /// earlier value, not forced on. Each frame decorator alphas are updated from their
        /// position relative to the scroll bar's left edge. The loop ends when current and target
        /// distance are within 0.0001, or after 10 seconds with an error.
        /// </summary>
        private IEnumerator ScrollTo(int column, bool animate = false) {
            var previousEnableInputs = EnableInputs;

            EnableInputs = false;

            float distance = (column + 0.5f) * this.grid.cellSize.x;
            scroll.animateRolling = animate;
            scroll.TargetDistance = distance;

            IList<MapPawn> decoratorPawns = this.levelCreator.AllDecoratorPawns;

            float loopTimeout = Time.time + 10f;
            bool scrollingActive;
            do {
                Bounds scrollBarBounds = scroll.BarBounds;
                float barXPos = scrollBarBounds.center.x - scrollBarBounds.extents.x;
                for (int i = 0; i < decoratorPawns.Count(); ++i) {
                    var decoratorPawn = decoratorPawns[i];
                    float xPos = barXPos - decoratorPawn.transform.position.x;
                    float alpha = Mathf.Min(1, Mathf.Max(0, xPos) / SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS);
                    decoratorPawn.Alpha = alpha;
                }

                // The check runs after the alpha update, so decorators also get their alpha on the
                // last pass, when scrolling has already reached the target.
                scrollingActive = Math.Abs(scroll.CurrentDistance - scroll.TargetDistance) > 0.0001f;

                if (scrollingActive) {
                    yield return null;
                }

                if (Time.time > loopTimeout) {
                    Debug.LogError("MapScreen.ScrollTo timed out!");
                    break;
                }
            } while (scrollingActive);

            // The grid column count is set to the scrolled-to column, and it only changes after
            // scrolling ends.
            this.grid.columns = column;

            EnableInputs = previousEnableInputs;
        }

        /// <summary>
        /// Expects an object tagged "Player" and creates a particle object for each foot bone
        /// found. The two are grouped under one parent only when both exist.
        /// </summary>
        private void InitializeFootstepEffects() {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            var leftBone = player.transform.FindTransformInChildren("LeftFoot");
            if (leftBone) {
                leftFootParticles = Instantiate(footstepParticlePrefab, leftBone.position, Quaternion.identity) as GameObject;
                leftFootParticles.SetActive(false);
                leftFootParticles.name = "Left Foot Particles";
                leftFoot = leftBone;
            }

            var rightBone = player.transform.FindTransformInChildren("RightFoot");
            if (rightBone) {
                rightFootParticles = Instantiate(footstepParticlePrefab, rightBone.position, Quaternion.identity) as GameObject;
                rightFootParticles.SetActive(false);
                rightFootParticles.name = "Right Foot Particles";
                rightFoot = rightBone;
            }

            if (leftFootParticles && rightFootParticles) {
                GameObject particles = new GameObject("Footstep Particles");
                leftFootParticles.transform.parent = particles.transform;
                rightFootParticles.transform.parent = particles.transform;
            }
        }

        /// <summary>
        /// Initial map setup. The early scroll is started without waiting for it, and levels and
        /// footstep effects are loaded while it runs. A new batch is needed when there are no saved
        /// batches or the last one is finished; if a starting treasure chest is pending, the new
        /// batch is created empty and the chest is added after it appears. Appearance is animated
        /// only for such a new batch and only when no card is on the spinning holder.
        /// </summary>
        private IEnumerator InitializeGame() {
            IgnoreTerrainCollisions(true);

            this.StartCoroutine(this.ScrollTo(SCROLL_EXTRA_COLUMNS));

            this.LoadLevels();
            this.InitializeFootstepEffects();

			var lastLevel = this.levelCreator.LastLevel;

            bool isSaveLevelsRequired = false;
            var isInventoryCardSelected = this.spinningMapCard.Card != null;
            var noPreviousLevels = this.levelCreator.levelBatches.Count == 0;
            // With no previous batches lastLevel can be null, so isFinished is read only when
            // batches exist.
            var isLastLevelFinished = noPreviousLevels ? false : lastLevel.isFinished;
            var useAnimations = (noPreviousLevels || isLastLevelFinished) && !isInventoryCardSelected;
            var showTreasureChest = !string.IsNullOrEmpty(this.treasureChestName);

			// A saved batch with no level pawns gets new ones, and the map must be saved
			// afterwards.
			if (lastLevel != null && lastLevel.levels.Count == 0) {
				Debug.LogError("Broken level batch without level pawns!");
				this.RecreateNextPlayLevels();
                isSaveLevelsRequired = true;
			}

            this.EnableInputs = false;
            if (!noPreviousLevels) {
                this.StartCoroutine(this.ScrollTo(lastLevel));
            }

			if (noPreviousLevels || isLastLevelFinished) {
                if(showTreasureChest) {
                    lastLevel = this.levelCreator.AddNewLevel(new List<GameLevel>());
                } else {
                    // A null batch means no levels are left: the path graph, coin marker and save
                    // are done here, and the end-of-game handling runs before input returns and
                    // the coroutine stops.
                    lastLevel = this.CreateNextLevel();
                    if (lastLevel == null) {
				        this.UpdatePathFinder();
                        this.UpdateReceivedCoinCount(isLastLevelFinished);
                        this.SaveLevels();
                        this.HandleNoMoreLevels();
                        this.EnableInputs = true;
                        yield break;
                    }
                }
                isSaveLevelsRequired = true;
            }

			yield return this.StartCoroutine(this.PlayLevelCreation(lastLevel, useAnimations));

            if(showTreasureChest) {
                this.CreateTreasureChest(this.treasureChestName);
            }

            // Shows how many coins were gained since the player left the map, but only when the
            // returned-from level was finished.
            UpdateReceivedCoinCount(isLastLevelFinished);

            if (isSaveLevelsRequired) {
                this.SaveLevels();
            }

			if (UseCardQueue != null) {
				var card = UseCardQueue;
                UseCardQueue = null;
				yield return this.StartCoroutine(this.UseCard(card));
			}

            // Fallback measure to resolve issues when the game save has an invalid character position
            if (!this.playerPawn.GetComponentInChildren<Renderer>().isVisible) {
                // If the avatar's renderer is not visible after setup, it moves to the player
                // position of the first map pawn found with a visible renderer; when none is
                // visible it stays where it is.
                var pos = Grid.Coordinate.Invalid;
                var pawns = GameObject.FindObjectsOfType<MapPawn>();
                foreach (var pawn in pawns) {
                    if (pawn.GetComponentInChildren<Renderer>().isVisible) {
                        pos = pawn.PlayersPosition;
                        break;
                    }
                }

                if (pos.IsValid()) {
                    this.playerPawn.GetComponent<GridPositioner>().SetPosition(pos);
                }
            }
                
            this.EnableInputs = true;
            // Colliders are refreshed once setup is done, since decorators may have been created
            // during loading and batch creation.
            this.UpdateDecoratorColliders();
        }

		/// <summary>
		/// Replaces the last batch's level pawns with three new ones, unless the saved
		/// MapHasQueuedLevel flag is set; in that case the batch stays as it is.
		/// </summary>
		internal void RecreateNextPlayLevels() {
			if (PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.MapHasQueuedLevel, false)) {
				return;
			}

			this.levelCreator.LastLevel.levels.Clear();
			var levels = this.FindNextPlayLevels(3);
			this.levelCreator.LastLevel.AddLevels(levels);
		}

		/// <summary>
		/// Asks for the next three playable levels and adds them as a new batch that starts fully
		/// transparent, for PlayLevelAppearCinematics or the path animation to reveal. Returns null
		/// when no levels are returned.
		/// </summary>
		private MapLevelBatch CreateNextLevel() {
            var levels = this.FindNextPlayLevels(3);

			MapLevelBatch level = null;
            if (levels != null) {
				level = this.levelCreator.AddNewLevel(levels);
                level.levels.Alpha = 0;

				foreach (var pawn in level.levels.Pawns) {
					// New pawns follow the current input state, since they were created after the
					// last EnableInputs call.
					pawn.gameObject.SetClickable(this.EnableInputs);
				}
				foreach (var pawn in level.misc.Pawns) {
					pawn.gameObject.SetClickable(this.EnableInputs);
				}

                // A batch made of a single level from the level queue sets the persisted
                // MapHasQueuedLevel flag; any other batch clears it.
                if (levels.Count == 1 && levels[0].IsFromLevelQueue) {
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.MapHasQueuedLevel, true, DataChangeImportance.Normal);
                    this.HandleLevelQueue();
                } else {
                    PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
                }
                    
			}

			return level;
		}

        /// <summary>
        /// Waits for the scroll to finish and one more frame before rescanning the path graph, so
        /// the scan sees the scrolled grid and the new batch. Without animations the batch's paths
        /// are started at full progress and not awaited.
        /// </summary>
        private IEnumerator PlayLevelCreation(MapLevelBatch level, bool useAnimations = true) {
            yield return this.StartCoroutine(this.ScrollTo(level, useAnimations));
            yield return null;
            this.UpdatePathFinder();

			if (useAnimations) {
                yield return this.StartCoroutine(this.PlayLevelAppearCinematics(level));
			} else {
                this.StartCoroutine(level.pathCreator.ProgressTo(1f, level.pathCreator.Paths));
			}
        }

        public AudioClip levelShowAudioClip;

        /// <summary>
        /// Plays the reveal sound, fades all level pawns in over one second and waits one second; a
        /// batch without level pawns returns right away.
        /// </summary>
        public IEnumerator PlayLevelAppearCinematics(MapLevelBatch level) {
            if (level.levels.Pawns.Count > 0) {
                SoundEngine.Instance.Play(this.levelShowAudioClip, 1, 1f);
                this.StartCoroutine(level.levels.FadeInAll(1f));

                yield return new WaitForSeconds(Mathf.Max(0.75f, 1f));
            } else {
                yield break;
            }
        }

        /// <summary>
        /// Adds the chest prefab as a misc pawn of the last batch; a batch must already exist.
        /// </summary>
        private void CreateTreasureChest(string prefabName) {
			var lastLevel = this.levelCreator.LastLevel;
            lastLevel.AddMiscPawns(new List<String> { prefabName });
        }

        public ParticleSystem appearEffect;

        /// <summary>
        /// Positions the effect while it is inactive, so it does not appear at the prefab's
        /// position for a frame. It is destroyed once it stops playing.
        /// </summary>
        private IEnumerator PlaySmokeEffect(MapPawn targetPawn) {
            var effect = (ParticleSystem)Instantiate(this.appearEffect);
            effect.gameObject.SetActive(false);
            effect.transform.position = targetPawn.transform.position;
            effect.gameObject.SetActive(true);
            effect.Play();
            effect.gameObject.SetClickable(this.EnableInputs);

            while (effect.isPlaying) {
                yield return null;
            }
            Destroy(effect.gameObject);
        }

        /// <summary>
        /// When showCoinMarker is true and coins changed, a marker with the difference appears near
        /// the avatar, then flies to the coin counter and fades out. For example, 120 coins stored
        /// and 150 now shows 30. The stored count is updated in every case.
        /// </summary>
        private void UpdateReceivedCoinCount(bool showCoinMarker) {
            if (showCoinMarker) {
                int coinDiff = PlayerHandler.CurrentPlayer.progress.CoinCount - lastCointCount;
                if (coinDiff != 0) {
                    Canvas canvas = this.coinCountChangeIndicator.GetComponentInParent<Canvas>();
                    // The screen point is divided by the canvas scale factor to turn pixels into
                    // canvas units for anchoredPosition.
                    Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, this.playerPawn.position + new Vector3(1.25f, 2f, 0));
                    screenPoint.x /= canvas.scaleFactor;
                    screenPoint.y /= canvas.scaleFactor;
                    this.coinCountChangeIndicator.SetActive(true);
                    (this.coinCountChangeIndicator.transform as RectTransform).anchoredPosition = screenPoint;
                    this.coinCountChangeIndicator.GetComponentInChildren<TMPro.TextMeshProUGUI>().SetText("{0}", coinDiff);

                    // The marker grows from 1% size over one second, starts moving to the counter
                    // after 0.9 seconds, and fades to alpha 0 over 0.5 seconds from 1.4 seconds
                    // on.
                    var tween = GoKitLite.instance.scaleFrom(this.coinCountChangeIndicator.transform, 1, new Vector3(0.01f, 0.01f, 0.01f)).setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);

                    var canvasGroup = this.coinCountChangeIndicator.GetComponent<CanvasGroup>();
                    tween = GoKitLite.instance.positionTo(this.coinCountChangeIndicator.transform, 1, this.coinCounterPosition.position).setDelay(2 - 1.1f).setEaseFunction(GoKitLiteEasing.Quintic.EaseInOut);
                    GoKitLite.instance.propertyTween(new FloatTweenProperty(canvasGroup, "alpha", 0), 0.5f).setDelay(1.4f).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);

                    // Only the move tween re-enables counter animation and hides the marker, so
                    // the counter starts counting when the marker arrives.
                    tween.setCompletionHandler((tr) => {
                        this.coinCounter.CanAnimate = true;
                        this.coinCountChangeIndicator.SetActive(false);
                    });
                }
            }
            lastCointCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        /// <summary>
        /// Walks the avatar along the path's curve over a time set by curve length: length divided
        /// by 10, or by 7.5 in giant mode, so length 15 takes 1.5 or 2 seconds. Input and the grid
        /// positioner are off during the walk, and any pending delayed save is cancelled because
        /// the walk ends with a save. At the end the avatar snaps to the path's last coordinate,
        /// input returns only if it was on before, and the path object is destroyed.
        /// </summary>
        private IEnumerator MovePlayerAlong(MapPath path) {

            bool wereInputsEnabled = this.EnableInputs;
            this.EnableInputs = false;

            this.avatarIsMoving = true;
            
            float divideSpeed = GiantMode ? 7.5f : 10;
            float duration = path.Curve.Length / divideSpeed;
            float endTime = Time.fixedTime + duration;

            var playerPositioner = this.playerPawn.GetComponent<GridPositioner>();
            playerPositioner.enabled = false;
            
            CameraShake camShake = null;

            IList<MapPawn> decoratorPawns = null;
            
            this.StopDelayedSaveLevels();

            // Giant mode adds foot particles, camera shake and weakening of nearby decorators;
            // normal walking hides the foot particles.
            if (GiantMode) {
                leftFootParticles.SetActive(true);
                leftFootParticles.GetComponent<ParticleSystem>().Play();
                rightFootParticles.SetActive(true);
                rightFootParticles.GetComponent<ParticleSystem>().Play();
                camShake = Camera.main.GetComponent<CameraShake>();
                if (camShake) {
                    camShake.Shake(0f, true);
                }
                decoratorPawns = this.levelCreator.AllDecoratorPawns;
            } else {
                leftFootParticles.SetActive(false);
                rightFootParticles.SetActive(false);
            }


            // Decorators collide with each other during the walk, so pushed decorators can knock
            // into one another; the collisions are ignored again once it ends.
            IgnoreTerrainCollisions(false);

            WaitForSeconds delay = new WaitForSeconds(0.005f);
            while (Time.time <= endTime) {
                float timeLeft = endTime - Time.time;
                // Progress t rises from 0 to 1 as endTime approaches and is used as the curve
                // parameter.
                float t = 1 - timeLeft / duration;

                this.playerPawn.position = path.Curve.PointAt(t);
                this.leftFootParticles.transform.position = leftFoot.position;
                this.rightFootParticles.transform.position = rightFoot.position;

                // In the first 20% of the walk the shake timer grows by 0.05 each step, between
                // 20% and 70% it is held at 1, and after that it is left to run down.
                if (t < 0.2f && camShake) {
                    camShake.ShakeTimer += 0.05f;
                } else if (t < 0.7f && camShake) {
                    camShake.ShakeTimer = 1f;
                }

                // Only in giant mode: each active, not yet weakened decorator with an enabled mesh
                // renderer near the avatar is weakened once. Its joint's break force is lowered to
                // 2.5 so contact can break it off.
                if (decoratorPawns != null) {
                    for (int i = 0; i < decoratorPawns.Count; ++i) {
                        var pawn = decoratorPawns[i];
                        if (pawn.Weakened || !pawn.gameObject.activeSelf) {
                            continue;
                        }
                        var rend = pawn.GetComponentInChildren<MeshRenderer>();
                        if (rend && rend.enabled) {
                            var distV = (pawn.transform.position - this.playerPawn.transform.position);
                            distV.y = 0;
                            // Squared horizontal distance is compared against a squared threshold,
                            // so height differences are ignored and no square root is needed.
                            float dist = distV.sqrMagnitude;
                            if (dist < 8.31875f) {
                                var body = pawn.GetComponentInChildren<Rigidbody>();
                                if (body) {
                                    var joint = body.GetComponent<Joint>();
                                    if (joint) {
                                        joint.breakForce = 2.5f;
                                    }
                                }
                                pawn.Weakened = true;
                            }
                        }
                    }
                }
                yield return delay;
            }
            IgnoreTerrainCollisions(true);

            leftFootParticles.GetComponent <ParticleSystem>().Stop();
            rightFootParticles.GetComponent<ParticleSystem>().Stop();

            playerPositioner.SetPosition(path.PathCoordinates[path.PathCoordinates.Count - 1]);
            playerPositioner.enabled = true;

            this.SaveLevels();

            if (wereInputsEnabled) {
                this.EnableInputs = true;
            }

            this.avatarIsMoving = false;

            Destroy(path.gameObject);
        }

        /// <summary>
        /// Cancels a pending delayed save, if any; calling it with nothing pending does nothing.
        /// </summary>
        public void StopDelayedSaveLevels() {
            if (this.delayedSaveLevelRoutine != null) {
                this.StopCoroutine(this.delayedSaveLevelRoutine);
                this.delayedSaveLevelRoutine = null;
            }
        }

        /// <summary>
        /// Only one delayed save is pending at a time: each call cancels the previous one and
        /// restarts the timer.
        /// </summary>
        public void DelayedSaveLevels(float delay = DEFAULT_SAVE_LEVEL_DELAY)
        {
            this.StopDelayedSaveLevels();
            this.delayedSaveLevelRoutine = this.DelayedSaveLevelsRoutine(delay);
            this.StartCoroutine(this.delayedSaveLevelRoutine);
        }

        private IEnumerator DelayedSaveLevelsRoutine(float delay) {
            yield return new WaitForSeconds(delay);
            this.SaveLevels();
            this.delayedSaveLevelRoutine = null;
        }

        /// <summary>
        /// Player-to-decorator collisions are always enabled here; the flag controls only
        /// decorator-to-decorator collisions.
        /// </summary>
        private static void IgnoreTerrainCollisions(bool ignore) {
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Map Decorators"), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Map Decorators"), LayerMask.NameToLayer("Map Decorators"), ignore);
        }

        /// <summary>
        /// Saves progress as if the avatar were already at the pawn, so leaving mid-walk still
        /// stores the destination. It then puts the avatar back and walks it there: a straight line
        /// in giant mode, a pathfinding route otherwise. The handler runs after arrival, with the
        /// avatar facing the pawn.
        /// </summary>
        private IEnumerator SelectPawn(MapPawn pawn, Action<MapPawn> targetReachedHandler) {
            this.playerPawn.GetComponentInChildren<EyeFollower>().lookAt = pawn.transform;

            var playerPositioner = this.playerPawn.GetComponent<GridPositioner>();
            var oldPlayerCoordinates = playerPositioner.GetPosition();
            var playerTargetCoordinates = pawn.PlayersPosition;

            // Save player state based on where he will be after movement
            playerPositioner.enabled = false;
            playerPositioner.SetPosition(playerTargetCoordinates);
            this.SaveLevels();

            playerPositioner.SetPosition(oldPlayerCoordinates);
            yield return this.StartCoroutine(this.MovePlayerTo(playerTargetCoordinates, this.GiantMode));

            this.playerPawn.GetComponentInChildren<EyeFollower>().lookAt = pawn.transform;
            this.playerPawn.GetComponentInChildren<AvatarMovementMonitor>().faceTargetWhenIdling = true;
            if (targetReachedHandler != null) {
                targetReachedHandler(pawn);
            }
        }

        /// <summary>
        /// Fades out the other level pawns and line paths, walks to the pawn and zooms in on it.
        /// Escape during the walk skips the zoom and undoes the fade and zoom so the map is usable
        /// again. Without escape the handler runs, which is ActivateLevelPawn in
        /// HandlePawnSelected.
        /// </summary>
        private IEnumerator SelectLevelPawn(MapPawn pawn, MapLevelBatch levelBatch, Action<MapPawn> targetReachedHandler) {

            this.EnableInputs = false;
            var mapPawnContainer = this.levelCreator.LastLevel.levels;
            float pawnFadeOutDuration = 1f;
            this.StartCoroutine(mapPawnContainer.FadeOutExcept(new List<MapPawn> { pawn }, pawnFadeOutDuration));
            this.StartCoroutine(this.FadeOutNonFootstepPaths(this.levelCreator.LastLevel, pawnFadeOutDuration, true));

            bool isEscaped = false;

            var escapeRoutine = this.ListenEscape(() => {
                isEscaped = true;
            });

            this.StartCoroutine(escapeRoutine);

            yield return this.StartCoroutine(this.SelectPawn(pawn, null));
            if (!isEscaped) {
                yield return this.StartCoroutine(this.ZoomToTarget(pawn));
            }

            this.StopCoroutine(escapeRoutine);

            if (isEscaped) {
                zoom.zoom = 1;
                this.zoom.gameObject.SetActive(false);
                this.StartCoroutine(this.levelCreator.LastLevel.levels.FadeInAll(0f));
                SetLevelPawnsActive(levelBatch, true);
                this.EnableInputs = true;
            } else if (targetReachedHandler != null) {
                targetReachedHandler(pawn);
            }

        }

        /// <summary>
        /// Calls the notifier on each Escape press until the routine is stopped or 60 seconds pass;
        /// the caller stops it once the walk and zoom end.
        /// </summary>
        private IEnumerator ListenEscape(Action escapeNotifier) {
            float timeout = UnityEngine.Time.time + 60;
            
            while (UnityEngine.Time.time < timeout) {
                if (GInput.GetKeyDown(KeyCode.Escape)) {
                    escapeNotifier();
                }
                yield return null;
            }
            Debug.LogError("ListenEscape wasn't stopped. This shouldn't happen! Oh gawd! Ids habbeding!");
        }

        /// <summary>
        /// Footstep paths are kept; only the other line paths of the batch fade out, and they are
        /// destroyed afterwards when destroyAfter is true.
        /// </summary>
        private IEnumerator FadeOutNonFootstepPaths(MapLevelBatch levelBatch, float duration, bool destroyAfter) {
            var linePaths = levelBatch.pathCreator.Paths.Where(x => !(x is FootstepPath)).ToList();
            yield return StartCoroutine(levelBatch.pathCreator.FadeOutOnly(linePaths, duration, destroyAfter));
        }

        /// <summary>
        /// Places the zoom wrapper where the ray from the scroll camera to the pawn's bounds center
        /// crosses the wrapper's own plane, then tweens Zoom to 0 over 0.75 seconds and waits for
        /// the tween to finish.
        /// </summary>
        private IEnumerator ZoomToTarget(MapPawn targetPawn) {
            this.zoom.gameObject.SetActive(true);
            this.zoom.Wrapper.gameObject.SetActive(true);

            Vector3 zoomTargetPosition = targetPawn.PawnBounds.WorldBounds.center;
            var ray = new Ray(this.scrollCamera.transform.position, zoomTargetPosition - this.scrollCamera.transform.position);
            var plane = new Plane(this.zoom.Wrapper.forward, this.zoom.Wrapper.position);
            float distance;
            plane.Raycast(ray, out distance);
            this.zoom.Wrapper.position = ray.origin + (ray.direction.normalized * distance);

            const float duration = 0.75f;
            var zoomTween = GoKitLite.instance.propertyTween(new FloatTweenProperty(this.zoom, "Zoom", 0f), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            while (GoKitLite.instance.isTweenActive(zoomTween.getId())) {
                yield return null;
            }
        }

        /// <summary>
        /// Stops every coroutine on this screen, records the coin count so the gain can be shown on
        /// return, saves, and activates the pawn.
        /// </summary>
        private void ActivateLevelPawn(MapPawn selectedPawn) {
			this.StopAllCoroutines();

            lastCointCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
            this.SaveLevels();

			if (selectedPawn != null) {
				selectedPawn.Activate();
			}
		}

        private void HandleTreasureChestClosing(TreasureChest chest) {
            this.StartCoroutine(this.CreateLevelAfterTreasureChest(chest));
        }

        /// <summary>
        /// Removes the closed chest's pawn with a smoke effect and rescans the path graph, since
        /// the chest no longer blocks it. It then creates and reveals the next level batch, or runs
        /// end-of-game handling when no levels are left; progress is saved in both cases.
        /// </summary>
        private IEnumerator CreateLevelAfterTreasureChest(TreasureChest chest) {
            for (int i = 0; i < this.levelCreator.LastLevel.misc.Pawns.Count; ++i) {
                var pawn = this.levelCreator.LastLevel.misc.Pawns[i];
                if (pawn.GetComponentInChildren<TreasureChest>() == chest) {
                    this.StartCoroutine(this.PlaySmokeEffect(pawn));

					this.levelCreator.LastLevel.misc.Pawns.RemoveAt(i);
					Destroy(pawn.gameObject);
                    this.UpdatePathFinder();

                    break;
                }
			}

            var levelBatch = this.CreateNextLevel();
            this.SaveLevels();
            if (levelBatch == null) {
                this.HandleNoMoreLevels();
                yield break;
            }

            yield return this.StartCoroutine(this.PlayLevelCreation(levelBatch));
        }

        /// <summary>
        /// Opening the chest gives its cards; the ClosedListeners subscription added in
        /// HandlePawnSelected continues with level creation.
        /// </summary>
        private void ActivateTreasureChest(MapPawn treasureChestPawn) {
            var treasure = treasureChestPawn.GetComponentInChildren<TreasureChest>();
            treasure.GiveCards();
        }

        /// <summary>
        /// Level, shop and sticker-book pawns respond only when they belong to the newest batch;
        /// level pawns are then locked while the avatar walks and zooms. Any other pawn responds
        /// only if it holds a TreasureChest, and it stops being clickable so the chest cannot be
        /// opened twice.
        /// </summary>
        private void HandlePawnSelected(MapPawn pawn, MapLevelBatch levelBatch) {
			ErrorLog.LogInfo(pawn.name + " clicked");
            if (pawn is MapLevelPawn || pawn is MapShopPawn || pawn is StickerBookPawn) {
                var lastLevelBatch = this.levelCreator.LastLevel;
                if (pawn != null && levelBatch == lastLevelBatch) {
                    lastLevelBatch.selectedLevel = pawn;
                    SetLevelPawnsActive(lastLevelBatch, false);
                    this.StartCoroutine(this.SelectLevelPawn(pawn, levelBatch, this.ActivateLevelPawn));
                }
            } else {
                var chest = pawn.GetComponentInChildren<TreasureChest>();
                if (chest != null) {
                    pawn.gameObject.SetClickable(false);
                    chest.ClosedListeners += this.HandleTreasureChestClosing;
                    this.StartCoroutine(this.SelectPawn(pawn, this.ActivateTreasureChest));
                }
            }
        }

        /// <summary>
        /// Turning pawns off also stops their hover and pulse animations; turning them on again
        /// restores only clickability, not those animations.
        /// </summary>
        private static void SetLevelPawnsActive(MapLevelBatch lastLevelBatch, bool active) {
            var levelPawns = lastLevelBatch.levels.Pawns;
            foreach (var pawn in levelPawns) {
				pawn.gameObject.SetClickable(active);
                if(!active) {
                    pawn.GetComponent<HoverPulse>().enabled = active;
                    pawn.GetComponent<PulseAnimation>().enabled = active;
                }
			}
        }

        /// <summary>
        /// Turns a click on the scroll surface into a grid cell through a raycast of up to 100
        /// units against the clicked object's collider. Clicks off the grid are ignored. The avatar
        /// is notified and stops facing its target even while it is moving, but a new walk and the
        /// click effect happen only when it is idle. The effect uses the walkable color if a path
        /// with positive length was found, otherwise the non-walkable color.
        /// </summary>
        private void HandleScrollClicked(MouseClickedEvent e) {
            Grid.Coordinate coord = Grid.Coordinate.Invalid;
            RaycastHit hit;
            if (e.sender.GetComponent<Collider>().Raycast(e.camera.ScreenPointToRay(e.position), out hit, 100)) {
                coord = this.grid.GetCoordinatesOnWorldPosition(hit.point);
                if (!coord.IsValid()) {
                    return;
                }
            } else {
                Debug.LogError("Unable to determine click point (" + e.position + ") on a grid plane.");
                return;
            }

            var avatar = playerPawn.GetComponentInChildren<MapAvatar>();
            if (avatar != null) {
                avatar.PlayerMoved();
            }

            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().faceTargetWhenIdling = false;

            if (!this.avatarIsMoving) {
                this.StartCoroutine(this.FadeOutNonFootstepPaths(this.levelCreator.LastLevel, 1f, true));

                bool pathFound = false;
                MapPath path = this.GetPathBetween(CoordinateReader.GetCoordinates(playerPawn), coord, this.GiantMode);
                if (path != null && path.Curve.Length > 0)
                {
                    pathFound = true;
                    this.StartCoroutine(this.MovePlayerAlong(path));
                }

                if (clickEffectEmitter != null)
                {
                    var color = pathFound ? walkableEffectColor : nonWalkableEffectColor;
                    var position = grid.GetWorldPositionOnCoordinates(coord);
                    var ep = new ParticleSystem.EmitParams();
                    ep.position = position;
                    ep.velocity = Vector3.zero;
                    ep.startSize = clickEffectEmitter.startSize;
                    ep.startLifetime = clickEffectEmitter.startLifetime;
                    ep.startColor = (Color32)color;
                    this.clickEffectEmitter.Emit(ep, 1);
                }
            }

        }

        /// <summary>
        /// A straight-line request makes a footstep path directly between the cells. Otherwise
        /// route points from the last batch are used, and null is returned when there are none.
        /// </summary>
        private MapPath GetPathBetween(Grid.Coordinate a, Grid.Coordinate b, bool useStraightLine = true) {
            if (useStraightLine) {
                return this.levelCreator.LastLevel.AddFootstepPath(a, b);
            } else {
                var points = this.levelCreator.LastLevel.FindPathPoints(a, b);
                if (points == null || points.Count == 0) {
                    return null;
                }
                return this.levelCreator.LastLevel.AddFootstepPath(points);
            }
        }

        [SerializeField]
        private Color walkableEffectColor = Color.green;
        [SerializeField]
        private Color nonWalkableEffectColor = Color.red;
        /// <summary>
        /// Walks from the avatar's current cell; when no path comes back, it finishes without
        /// moving.
        /// </summary>
        private IEnumerator MovePlayerTo(Grid.Coordinate targetCoordinate, bool useStraightLine = true) {
            var from = CoordinateReader.GetCoordinates(this.playerPawn);
            var to = targetCoordinate;

            MapPath path = this.GetPathBetween(from, to, useStraightLine);

            if (path != null) {
                yield return this.StartCoroutine(this.MovePlayerAlong(path));
            }
        }

        /// <summary>
        /// Only the first time no levels are left is the game marked finished and the "GameEnd"
        /// resource instantiated, if it exists; later calls do nothing.
        /// </summary>
        private void HandleNoMoreLevels() {
            if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.gameFinished, 0) <= 0) {
                Debug.Log("Game finished for the first time!");
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.gameFinished, 1, DataChangeImportance.Normal);

				var obj = Resources.Load("GameEnd");
				if (obj != null) {
					GameObject.Instantiate(obj);
				}
            }
        }

        #endregion

    }

}

/*
 * Keeps a window of grid cells around a movable Center filled with pooled tiles, and tints them
 * from a selectable theme. Each cell is a block-group Transform held by BlockGrid. It gets a
 * background tile, and cells in row 0 also get a ground tile. Changing Center calls UpdateBlocks,
 * which fills the smaller min window and destroys groups outside the larger max window, so cells
 * between the two survive small moves. Every tile is spawned through CreateBlock, which scales it
 * to the cell and resets it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace QuateVia.ingame.digging
{
    public class Blocks : MonoBehaviour
    {
        #region Fields

        //field for storing grid
        [SerializeField]
        private BlockGrid grid;
        /// <summary>
        /// Cell the filled window is centred on; negative rows are never generated.
        /// </summary>
        private BlockGrid.Coordinate _center = BlockGrid.Coordinate.zero;

        /// <summary>
        /// Null until the first ApplyTheme, which uses that to tell a first application from a
        /// switch.
        /// </summary>
        private Block groundPrefab;
        [SerializeField]
        private BackgroundBlock backgroundBlockPrefab;
        [SerializeField]
        private ForegroundBlock foregroundBlockPrefab;
        [SerializeField]
        private RockBlock rockBlockPrefab;
        [SerializeField]
        private ItemBlock itemBlockPrefab;

        /// <summary>
        /// Each theme needs at least three colours and a ground prefab carrying a Block component.
        /// </summary>
        [SerializeField]
        private Theme[] themes;

        /// <summary>
        /// The min counts set the window that is always filled, and the max counts set the wider
        /// window beyond which groups are discarded. With the defaults, rows use 10 for both, so
        /// rows go as soon as they leave the filled window, while up to 20 columns are kept.
        /// </summary>
        [SerializeField]
        private int minVerticalBlockCount = 10;
        [SerializeField]
        private int minHorizontalBlockCount = 10;
        [SerializeField]
        private int maxVerticalBlockCount = 10;
        [SerializeField]
        private int maxHorizontalBlockCount = 20;

        /// <summary>
        /// array of background sprites that will be set randomly in runtime
        /// </summary>
        /// 
        [SerializeField]
        private Sprite[] blockSprites;
        
        /// <summary>
        /// Native size of each pooled prefab, recorded when its pool is made; CreateBlock divides
        /// the cell width by it.
        /// </summary>
        private Dictionary<Block, Vector3> blockPrefabSizes = new Dictionary<Block,Vector3>();



        /// <summary>
        /// Stays at -1 even though Awake applies theme 0, so assigning 0 later applies theme 0
        /// again.
        /// </summary>
        private int _selectedThemeIndex = -1;

        #endregion

        #region Unity
        
        static Blocks ()
        {
            // Makes Unity assertions throw exceptions rather than just log, for the whole game
            // once this type is initialised.
            UnityEngine.Assertions.Assert.raiseExceptions = true;
        }

        #endregion

        #region Accessors

        public Color BlockColor
        {
            get;
            set;
        }

        public Color DiggedBlockColor
        {
            get;
            set;
        }

        public Color ItemBlockColor
        {
            get;
            set;
        }

        /// <summary>
        /// method for getting background sprites
        /// </summary>
        public Sprite[] BlockSprites
        {
            get { return blockSprites; }
        }

        public Theme[] Themes
        {
            get { return themes; }
        }

        public int SelectedThemeIndex
        {
            get { return _selectedThemeIndex; }
            set
            {
                // Accepts indices 0 to Themes.Length - 1; assigning the current index again does
                // nothing.
                if (value < 0 || value > Mathf.Max(0, Themes.Length - 1))
                {
                    throw new IndexOutOfRangeException();
                }
                if (value != _selectedThemeIndex)
                {
                    _selectedThemeIndex = value;
                    ApplyTheme(themes[value]);
                }
            }
        }
        /// <summary>
        /// properties for blocks
        /// </summary>
        public BlockGrid.Coordinate Center
        {
            get
            {
                return _center;
            }
            set
            {
                // Only a real change regenerates the window.
                if (!_center.Equals(value))
                {
                    _center = value;
                    UpdateBlocks();
                }
            }
        }

        /// <summary>
        /// method for returning private BlockGrid field
        /// </summary>
        public BlockGrid Grid
        {
            get
            {
                return grid;
            }
        }

        #endregion

        /// <summary>
        /// method for setting where new block objects should be generated
        /// </summary>
        private void Awake()
        {
            // Pools must exist before any tile is spawned. The background pool is pre-filled with
            // one tile per min-window cell, which is 100 with the defaults.
            InitializeObjectPool(backgroundBlockPrefab, minHorizontalBlockCount * minVerticalBlockCount); //Background blocks are the most abundant ones
            InitializeObjectPool(foregroundBlockPrefab, 1);
            InitializeObjectPool(rockBlockPrefab, 1);
            InitializeObjectPool(itemBlockPrefab, 1);
            // The theme must come before UpdateBlocks, because creating ground tiles needs
            // groundPrefab.
            ApplyTheme(themes[0]);
            UpdateBlocks();            
        }

        private void ApplyTheme(Theme theme)
        {
            // Colour slots are 0 for the normal tile, 1 for a dug background and 2 for an active
            // item.
            BlockColor = theme.colors[0];
            DiggedBlockColor = theme.colors[1];
            ItemBlockColor = theme.colors[2];
            ResetBlocks();

            // On a switch, every old ground tile goes back to its pool and a new one is made for
            // each row-0 group. On the first call, UpdateBlocks creates them instead.
            bool hadGround = groundPrefab != null;
            if (hadGround)
                ObjectPool.RecycleAll(groundPrefab);
            Block newGroundPrefab = theme.groundPrefab.GetComponent<Block>();
            groundPrefab = newGroundPrefab;
            // One ground tile per column of the min window.
            InitializeObjectPool(groundPrefab, minHorizontalBlockCount);
            if (hadGround)
            {
                foreach (BlockGrid.Coordinate coord in Grid.UsedCoordinates)
                {
                    if (coord.row == 0)
                        CreateGroundBlock(Grid.GetBlockGroup(coord.row, coord.column));
                }
            }
        }

        /// <summary>
        /// Resets every tile in every used group, whatever its type, so tiles pick up new theme
        /// colours.
        /// </summary>
        public void ResetBlocks()
        {
            IList<BlockGrid.Coordinate> list = Grid.UsedCoordinates;
            foreach (BlockGrid.Coordinate coord in list)
            {
                Transform blockGroup = Grid.GetBlockGroup(coord.row, coord.column);
                for (int i = 0; i < blockGroup.childCount; i++)
                {
                    Block block = blockGroup.GetChild(i).GetComponent<Block>();
                    if (block != null)
                        block.ResetBlock();
                }
            }
        }

        /// <summary>
        /// method used for initializing object pool
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private void InitializeObjectPool<T>(T prefab, int poolSize = 0) where T : Block
        {
            // Reads the prefab's bounds now so that spawned copies can be scaled without measuring
            // them.
            ObjectPool.CreatePool(prefab, poolSize);
            blockPrefabSizes[prefab] = prefab.GetBounds().size;
        }

        /// <summary>
        /// method for generating blocks from grid bounds (rows and cols)
        /// </summary>
        void UpdateBlocks()
        {
            // Each coordinate of the filled window is removed from this list as it is visited.
            // What remains lies outside that window, and only entries that are also outside the
            // max window are discarded.
            IList<BlockGrid.Coordinate> list = Grid.UsedCoordinates;

            // Example with Center (0, 0) and the defaults: rows 0 to 9 and columns -5 to 4 are
            // filled, and columns -10 to 9 are kept.
            BlockGrid.Coordinate topLeft = TopLeft(Center, minVerticalBlockCount, minHorizontalBlockCount);
            BlockGrid.Coordinate bottomRight = BottomRight(Center, minVerticalBlockCount, minHorizontalBlockCount);
            for (int r = topLeft.row; r <= bottomRight.row; r++)
            {
                bool aboveGroundLevel = r == 0;
                for (int c = topLeft.column; c <= bottomRight.column; c++)
                {
                    Transform blockGroup = Grid.AddOrGetBlockGroup(r, c);

                    var existingBlock = GetBlock<BackgroundBlock>(blockGroup);
                    // A group that already has a background keeps all its tiles untouched,
                    // including any foreground, rock or item tiles.
                    bool generate = existingBlock == null;

                    if (generate)
                    {
                        CreateBackgroundBlock(blockGroup);
                        // The ground tile is created after the background in the same group.
                        if (aboveGroundLevel)
                            CreateGroundBlock(blockGroup);
                    }
                    list.Remove(new BlockGrid.Coordinate(r, c));
                }
            }

            if (list.Count > 0)
            {
                BlockGrid.Coordinate topLeftThreshold = TopLeft(Center, maxVerticalBlockCount, maxHorizontalBlockCount);
                BlockGrid.Coordinate bottomRightThreshold = BottomRight(Center, maxVerticalBlockCount, maxHorizontalBlockCount);

                foreach (BlockGrid.Coordinate coord in list)
                {
                    if (coord.row < topLeftThreshold.row || coord.row > bottomRightThreshold.row ||
                        coord.column < topLeftThreshold.column || coord.column > bottomRightThreshold.column)
                    {
                        Transform blockGroup = Grid.GetBlockGroup(coord.row, coord.column);
                        if (blockGroup == null)
                        {
                            Debug.LogError("Whaaat!!!");
                        }
                        //for this coord remove it from the grid and recycle it among pools
                        for (int blockIndex = blockGroup.childCount - 1; blockIndex >= 0; blockIndex--)
                        {
                            // Children are visited from last to first, so the remaining indices
                            // stay valid if a recycled tile leaves the group.
                            Transform block = blockGroup.GetChild(blockIndex);
                            block.Recycle();
                        }
                        // The group is unregistered from the grid and destroyed only after all its
                        // tiles are back in their pools.
                        Grid.RemoveBlockGroup(blockGroup);
                        Destroy(blockGroup.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first child of the group that has a T component. Returns null when the group
        /// is null or no child matches. Subclasses count, so asking for DiggableBlock also matches
        /// foreground, item and rock tiles.
        /// </summary>
        public T GetBlock<T>(Transform blockGroup) where T : Block
        {
            T block = null;
            if (blockGroup != null)
            {
                for (int i = 0; i < blockGroup.childCount; i++)
                {
                    Transform child = blockGroup.GetChild(i);
                    block = child.gameObject.GetComponent<T>();
                    if (block != null)
                        break;
                }
            }
            return block;
        }

        /// <summary>
        /// Looks up the group at row and column, then searches it as above.
        /// </summary>
        public T GetBlock<T>(int row, int column) where T : Block
        {
            return GetBlock<T>(grid.GetBlockGroup(row, column));
        }

        /// <summary>
        /// spawn block
        /// </summary>
        /// <param name="blockGroup"></param>
        /// <returns></returns>
        private T CreateBlock<T>(Transform blockGroup, T blockPrefab) where T : Block
        {
            // Spawns from the pool as a child of the group. The name is overwritten straight away
            // so repeated spawns don't pile up suffixes.
            T block = blockPrefab.Spawn(blockGroup);
            block.name = blockPrefab.name + " (clone)"; //to avoid Unity adding "(clone)" each time an object is spawned
            // Ground must be set before Coordinate is read, because Coordinate looks up the parent
            // group in Ground.Grid.
            block.Ground = this;

            BlockGrid.Coordinate coordinate = block.Coordinate;
            // Produces names such as "BackgroundBlock (clone) (r: 3, c: -2)".
            block.name = String.Format("{2} (r: {0}, c: {1})", coordinate.row, coordinate.column, block.name);

            Vector3 prefabSize = Vector3.one;
            if (!blockPrefabSizes.TryGetValue(blockPrefab, out prefabSize))
                throw new InvalidOperationException(String.Format("Unable to find prefab size for {0}", blockPrefab));
            // One uniform scale based on widths only: a 2-unit-wide sprite in a 1-unit cell gets
            // scale 0.5 on every axis.
            float scale = Grid.BlockSize.x / prefabSize.x;
            block.transform.localScale = Vector3.one * scale;
            block.transform.localPosition = Vector3.zero;
            // Reset runs last so subclasses can already use Ground and the parent group. A
            // foreground tile copies the background's sprite here, so the background must be
            // spawned first.
            block.ResetBlock();
            return block;
        }

        /// <summary>
        /// method for generating ForegroundBlock prefab
        /// </summary>
        /// <param name="blockGroup"></param>
        /// <returns></returns>
        public ForegroundBlock CreateForegroundBlock(Transform blockGroup)
        {
            ForegroundBlock block = CreateBlock(blockGroup, foregroundBlockPrefab);
            // Sits one unit lower in z than the background, which stays at local z 0.
            block.transform.localPosition += Vector3.back;
            block.name = "Foreground " + block.name;
            return block;
        }

        /// <summary>
        /// method for generating BackgroundBlock prefab
        /// </summary>
        /// <param name="blockGroup"></param>
        /// <returns></returns>
        public BackgroundBlock CreateBackgroundBlock(Transform blockGroup)
        {
            BackgroundBlock block = CreateBlock(blockGroup, backgroundBlockPrefab);
            block.name = "Background " + block.name;
            return block;
        }

        /// <summary>
        /// method for generating Ground prefab
        /// </summary>
        /// <param name="blockGroup"></param>
        /// <returns></returns>
        public Block CreateGroundBlock(Transform blockGroup)
        {
            Block block = CreateBlock(blockGroup, groundPrefab);
            // Places the ground half a cell above the group's centre, at its top edge, and at z -1
            // like the other overlay tiles.
            block.transform.localPosition = new Vector3(0f, grid.BlockSize.y * 0.5f, -1f);
            return block;
        }

        /// <summary>
        /// method for generating RockBlock prefab
        /// </summary>
        /// <param name="blockGroup"></param>
        /// <returns></returns>
        public RockBlock CreateRock(Transform blockGroup)
        {
            RockBlock block = CreateBlock(blockGroup, rockBlockPrefab);
            block.transform.localPosition += Vector3.back;
            return block;
        }

        /// <summary>
        /// method for generating ItemBlock prefab
        /// </summary>
        /// <param name="blockGroup"></param>
        /// <returns></returns>
        public ItemBlock CreateItemBlock(Transform blockGroup)
        {
            ItemBlock block = CreateBlock(blockGroup, itemBlockPrefab);
            block.transform.localPosition += Vector3.back;
            return block;
        }

        /// <summary>
        /// method for getting TopLeft block coordinates
        /// </summary>
        /// <param name="center"></param>
        /// <param name="rowCount"></param>
        /// <param name="columnCount"></param>
        /// <returns></returns>
        private static BlockGrid.Coordinate TopLeft(BlockGrid.Coordinate center, int rowCount, int columnCount)
        {
            int row = Mathf.Max(0, center.row - rowCount / 2); //zero is max value here, otherwise it won't generate ground level blocks correctly.
            // Integer division means a count of 10 or 11 both give a left column of centre - 5.
            int column = center.column - columnCount / 2;
            return new BlockGrid.Coordinate(row, column);
        }

        /// <summary>
        /// method for getting BottomRight block coordinates
        /// </summary>
        /// <param name="center"></param>
        /// <param name="rowCount"></param>
        /// <param name="columnCount"></param>
        /// <returns></returns>
        private static BlockGrid.Coordinate BottomRight(BlockGrid.Coordinate center, int rowCount, int columnCount)
        {
            // When the window would start above row 0, topRow holds that negative overshoot.
            // Subtracting it slides the window down so it keeps its full height.
            int topRow = Mathf.Min(0, center.row - rowCount / 2); //zero is max value here, because we don't want go up ground level.
            // (rowCount + 1) & 1 is 1 for even counts, so the span covers exactly rowCount rows.
            // Example with centre row 0 and count 10: topRow = -5 and row = 0 + 5 - 1 + 5 = 9,
            // giving rows 0 to 9. With centre row 8, the rows are 3 to 12.
            int row = center.row + rowCount / 2 - ((rowCount + 1) & 1) - topRow;
            int column = center.column + columnCount / 2 - ((columnCount + 1) & 1);
            return new BlockGrid.Coordinate(row, column);
        }

        [Serializable]
        public class Theme
        {
            /// <summary>
            /// Must carry a Block component, which ApplyTheme fetches with GetComponent.
            /// </summary>
            public GameObject groundPrefab;
            public Color[] colors;
        }
    }
}

/*
 * Builds and tracks the map's level batches and re-raises each batch's level-selected event
 * through one event. Each batch is a prefab instance holding level pawns and decorator pawns.
 * LoadLevels rebuilds the whole list from saved progress. AddNewLevel appends one batch, places it
 * in the next run of grid columns, and fills it with shuffled levels, plus sticker book and shop
 * pawns chosen from the current player's pass count. GetProgress turns the batches back into save
 * data in order, and shop ids come from a static queue shared by all instances until
 * ResetShopQueue clears it.
 */
namespace QuateVia.levelselector.map
{
  using System.Collections.Generic;
  using QuateVia.levels;
  using QuateVia.player;
  using UnityEngine;

  public class MapLevelCreator : MonoBehaviour
  {
    /// <summary>
    /// Starting column of the very first batch; every later batch starts from the previous batch's
    /// lastColumn.
    /// </summary>
    private const int COLUMNS_TO_FIRST_LEVEL = 2;
    /// <summary>
    /// Width of one batch, so a batch starting at column 2 ends at column 11.
    /// </summary>
    private const int COLUMNS_PER_LEVEL_BATCH = 10;

    public MapLevelBatch mapLevelBatchPrefab;

    public Grid grid;

    public MapPositionRandomizer positionRandomizer;

    public MapPawnFactory shopPawnFactory;

    /// <summary>
    /// Static, so the shuffled shop order and the countdown in shopsLeft persist across instances;
    /// entries are handed out from the end of the list toward index 0.
    /// </summary>
    private static List<string> shopPawnQueue;
    private static int shopsLeft;

    [System.NonSerialized]
    public List<MapLevelBatch> levelBatches = new List<MapLevelBatch>();

    public event MapLevelBatch.LevelSelectedHandler LevelSelectedListeners;

    public IList<MapPawn> AllLevelPawns
    {
      get
      {
        var levelPawns = new List<MapPawn>();
        // Builds a new list on every read by concatenating each batch's level pawns in batch
        // order.
        foreach (var levelBatch in this.levelBatches)
        {
          levelPawns.AddRange(levelBatch.levels.Pawns);
        }
        return levelPawns;
      }
    }

    public IList<MapPawn> AllDecoratorPawns
    {
      get
      {
        var decoratorPawns = new List<MapPawn>();
        foreach (var levelBatch in this.levelBatches)
        {
          decoratorPawns.AddRange(levelBatch.decorators.Pawns);
        }
        return decoratorPawns;
      }
    }

    /// <summary>
    /// Level pawns come first in the result, followed by decorator pawns.
    /// </summary>
    public IList<MapPawn> GetAllPawns()
    {
      var pawns = new List<MapPawn>();
      pawns.AddRange(this.AllLevelPawns);
      pawns.AddRange(this.AllDecoratorPawns);
      return pawns;
    }

    /// <summary>
    /// Get's the MapLevelCreator last created level batch
    /// </summary>
    public MapLevelBatch LastLevel
    {
      // Null when no batches exist, which is why AddNewLevel checks Count before reading it.
      get { return this.levelBatches.Count > 0 ? this.levelBatches[this.levelBatches.Count - 1] : null; }
    }

    private void HandleLevelSelected(MapPawn levelPawn, MapLevelBatch levelBatch)
    {
      if (this.LevelSelectedListeners != null)
      {
        this.LevelSelectedListeners(levelPawn, levelBatch);
      }
    }

    /// <summary>
    /// Creates new levels from data. Call initialize first before loading levels!
    /// </summary>
    /// <param name="history">The new levels' history list.</param>
    public void LoadLevels(List<MapLevelProgress> history)
    {
      // Replaces any previous list, so list order matches the saved history order returned later
      // by GetProgress.
      this.levelBatches = new List<MapLevelBatch>(history.Count);
      foreach (var progress in history)
      {
        var newLevelBatch = Instantiate(this.mapLevelBatchPrefab);
        newLevelBatch.CreateFrom(progress, this);

        newLevelBatch.LevelSelectedListeners += this.HandleLevelSelected;
        this.levelBatches.Add(newLevelBatch);
      }
    }

    public MapLevelBatch AddNewLevel(IList<GameLevel> gameLevels)
    {
      // Added to the previous batch's lastColumn: with lastColumn 11 the new batch spans columns
      // 12 to 21.
      int emptyRows = 1;

      var newLevelBatch = Instantiate(this.mapLevelBatchPrefab);
      // Indices continue from the last batch, starting at 0 for the first.
      var newLevelIndex = this.levelBatches.Count > 0 ? (this.LastLevel.index + 1) : 0;
      newLevelBatch.Initialize(newLevelIndex, this);

      newLevelBatch.LevelSelectedListeners += this.HandleLevelSelected;

      newLevelBatch.firstColumn = this.levelBatches.Count > 0 ? (this.LastLevel.lastColumn + emptyRows) : MapLevelCreator.COLUMNS_TO_FIRST_LEVEL;
      newLevelBatch.lastColumn = newLevelBatch.firstColumn + MapLevelCreator.COLUMNS_PER_LEVEL_BATCH - 1;
      this.levelBatches.Add(newLevelBatch);

      if (gameLevels != null && gameLevels.Count > 0)
      {
        gameLevels.Shuffle();
        newLevelBatch.AddLevels(gameLevels);

        // add stickerbook option
        var currentPlayer = PlayerHandler.CurrentPlayer;
        var timesPassed = currentPlayer.playedLevels.GetTimesPassed();
        // A sticker book pawn is added when timesPassed mod 3 is 1, for example at 1, 4 and 7
        // passes.
        if ((timesPassed % 3) == 1)
        {
          newLevelBatch.AddLevels(new List<string> { "StickerBook Pawn" });
        }

        // add shop if it's time for one
        int nextProgress = currentPlayer.progress.GetSetting<int>(
          ProgressID.levelsPlayedBeforeShowingNextShopScreen,
          0
        );
        // A stored threshold 4 or more above timesPassed is reset to 0, which forces the check
        // below to add a shop now; for example stored 10 with timesPassed 5 resets and then 5 >= 0
        // holds.
        if(nextProgress >= timesPassed + 4){
          currentPlayer.progress.SetSetting(
            ProgressID.levelsPlayedBeforeShowingNextShopScreen,
            0,
            DataChangeImportance.DoesNotTriggerSaveToServer
          );
          nextProgress = 0;
        }
        // On reaching the threshold a new one is stored: 1 when nothing has been passed yet,
        // otherwise timesPassed plus RandInt(2,4). A shop pawn is added only when timesPassed is
        // above 0, so the first batch just sets the threshold to 1.
        if (timesPassed >= nextProgress)
        {
          if(timesPassed == 0){
            nextProgress = 1;
          }
          else {
            nextProgress = timesPassed + RandRange.RandInt(2,4);
          }
          currentPlayer.progress.SetSetting(
            ProgressID.levelsPlayedBeforeShowingNextShopScreen,
            nextProgress,
            DataChangeImportance.DoesNotTriggerSaveToServer
           );


          if (timesPassed > 0)
          {
            var shopId = this.GetNextShop();
            newLevelBatch.AddLevels(new List<string> { shopId });
          }

        }

        // In Dynamic mode, every shop pawn among this batch's level pawns advances progress for
        // its inventory prefab name.
        if (QuateVia.game.GameSettings.shopSettings.progressType ==
            QuateVia.game.ShopSettings.ProgressType.Dynamic)
        {
          for (var i = 0; i < newLevelBatch.levels.Pawns.Count; i++)
          {
            var pawn = newLevelBatch.levels.Pawns[i];
            MapShopPawn shop = pawn as MapShopPawn;
            if (shop != null && shop.shopInventoryPrefab != null)
            {
              string name = shop.shopInventoryPrefab.name;
              ShopInventory.AdvanceShopProgress(name);
            }
          }
        }
      }

      // Decorators are added even when no game levels were given.
      var decoratorCount = RandRange.RandInt(8, 13);
      newLevelBatch.AddDecorators(decoratorCount);

      return newLevelBatch;
    }

    public static void ResetShopQueue()
    {
      shopPawnQueue = null;
    }

    /// <summary>
    /// The first call loads ids from the factory and drops one id. When shopsLeft reaches 0 the
    /// list is reshuffled, so each remaining shop is returned once per round; with three ids,
    /// indices 2, 1 and 0 are returned, and then a new shuffle follows.
    /// </summary>
    private string GetNextShop()
    {
      if (shopPawnQueue == null)
      {
        shopPawnQueue = this.shopPawnFactory.GetIds();
        shopsLeft = 0;

        shopPawnQueue.Remove("Shop Pawn - Shoes");
      }

      if (shopsLeft <= 0)
      {
        shopPawnQueue.Shuffle();
        shopsLeft = shopPawnQueue.Count;
      }

      shopsLeft--;
      return shopPawnQueue[shopsLeft];
    }

    /// <summary>
    /// Create progress history data list from the current level batches.
    /// </summary>
    /// <returns>Progress list</returns>
    public List<MapLevelProgress> GetProgress()
    {
      // One progress entry per batch in list order, the same shape LoadLevels takes back.
      var progressList = new List<MapLevelProgress>(this.levelBatches.Count);
      for (var i = 0; i < this.levelBatches.Count; i++)
      {
        progressList.Add(this.levelBatches[i].GetProgress());
      }

      return progressList;
    }
  }
}

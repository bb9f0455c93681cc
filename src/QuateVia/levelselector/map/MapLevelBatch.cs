namespace QuateVia.levelselector.map {
  using System.Collections.Generic;
  using System.Linq;
  using Pathfinding;
  using QuateVia.game;
  using QuateVia.levels;
  using UnityEngine;

  /// <summary>
  /// One segment of the map, between firstColumn and lastColumn: the level pawns offered to the player
  /// (levels, shop, sticker book), decorators, other pawns (e.g. a treasure chest) and the paths walked on it.
  /// Saved and restored as a MapLevelProgress (the other pawns and the paths are not saved).
  /// </summary>
  public class MapLevelBatch : MonoBehaviour {
    /// <summary>
    /// The search may go this many columns beyond the from/to span on each side. From column 5 to 8
    /// it searches columns 3 to 10, never below 0.
    /// </summary>
    private const int PATH_SEARCH_EXTRA_COLUMNS = 2;

    public delegate void LevelSelectedHandler(MapPawn levelPawn, MapLevelBatch levelBatch);

    /// <summary>
    /// Raised for any pawn created with HandlePawnClicked: levels, shops, sticker book and misc
    /// pawns, not decorators.
    /// </summary>
    public event LevelSelectedHandler LevelSelectedListeners;

    public MapPawnContainer levels;
    public MapPawnContainer decorators;
    public MapPawnContainer misc;
    public MapPathCreator pathCreator;

    public MapPawnFactory levelPawnFactory;
    public MapPawnFactory decoratorPawnFactory;
    public MapPawnFactory miscPawnFactory;

    public int index;
    public int firstColumn;
    public int lastColumn;
    public bool isFinished;
    public MapPawn selectedLevel;

    private MapLevelCreator creator;

    /// <summary>
    /// Valid only after Initialize or CreateFrom has set the creator.
    /// </summary>
    private Grid Grid {
      get { return this.creator.grid; }
    }

    public void Initialize(int index, MapLevelCreator creator) {
      this.index = index;
      this.creator = creator;
    }

    /// <summary>
    /// Restores a saved level batch.
    /// </summary>
    public void CreateFrom(MapLevelProgress progress, MapLevelCreator creator) {
      // Must come first: the factories below need Grid, which comes from the creator.
      this.Initialize(progress.index, creator);
      this.firstColumn = progress.areaFirstColumn;
      this.lastColumn = progress.areaLastColumn;
      this.isFinished = progress.IsFinished;

      // For a finished batch the level factory returns only the selected pawn, inactive and not
      // clickable.
      foreach (var pawn in this.levelPawnFactory.CreatePawns(progress, this.Grid, this.HandlePawnClicked)) {
        this.levels.AddPawn(pawn);
      }

      // The level factory knows only levels: the shop and sticker book pawns come from their own factories
      if (!progress.IsFinished && progress.levelPawns != null) {
        foreach (var pawnData in progress.levelPawns) {
          var factory = this.GetFactoryFor(pawnData.id);
          // Ids mapped to the level factory are skipped, since the loop above already handled
          // them.
          if (factory != this.levelPawnFactory) {
            this.levels.AddPawn(factory.CreatePawn(pawnData.id, this.Grid, pawnData.Coordinate, this.HandlePawnClicked));
          }
        }
      }

      var selectedPawn = progress.SelectedLevelPawn;
      if (selectedPawn != null) {
        // Matched by id: with duplicate ids the first pawn wins, and with no match selectedLevel
        // becomes null.
        this.selectedLevel = this.levels.Pawns.FirstOrDefault(pawn => pawn.GetProgressData().id == selectedPawn.Value.id);
      }

      if (progress.decoratorPawns != null) {
        foreach (var pawnData in progress.decoratorPawns) {
          // Decorators get no click handler.
          this.decorators.AddPawn(this.decoratorPawnFactory.CreatePawn(pawnData.id, this.Grid, pawnData.Coordinate, null));
        }
      }
    }

    public void AddLevels(IList<GameLevel> gameLevels) {
      foreach (var level in gameLevels) {
        // A free cell is looked up for each pawn after the previous one was added, because
        // GetFreePosition reads the containers.
        this.levels.AddPawn(this.levelPawnFactory.CreatePawn(level, this.Grid, this.GetFreePosition(true), this.HandlePawnClicked));
      }
    }

    /// <summary>
    /// Adds pawns that are chosen like levels (shops, sticker book) by their ids.
    /// </summary>
    public void AddLevels(List<string> pawnIds) {
      foreach (var id in pawnIds) {
        this.levels.AddPawn(this.GetFactoryFor(id).CreatePawn(id, this.Grid, this.GetFreePosition(true), this.HandlePawnClicked));
      }
    }

    public void AddMiscPawns(List<string> pawnIds) {
      foreach (var id in pawnIds) {
        this.misc.AddPawn(this.GetFactoryFor(id).CreatePawn(id, this.Grid, this.GetFreePosition(true), this.HandlePawnClicked));
      }
    }

    /// <summary>
    /// Adds random decorators on free cells of the batch.
    /// </summary>
    public void AddDecorators(int count) {
      List<string> ids = this.decoratorPawnFactory.GetIds();
      // No decorator ids means no decorators.
      if (ids.Count == 0) {
        return;
      }

      for (int i = 0; i < count; ++i) {
        var position = this.GetFreePosition(false);
        if (!position.IsValid()) {
          // Stops at the first cell that can't be found, so a full batch gets fewer than count
          // decorators.
          return;
        }
        // Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1 can be
        // picked.
        string id = ids[Random.Range(0, ids.Count)];
        this.decorators.AddPawn(this.decoratorPawnFactory.CreatePawn(id, this.Grid, position, null));
      }
    }

    public MapLevelProgress GetProgress() {
      var progress = new MapLevelProgress();
      progress.index = this.index;
      progress.areaFirstColumn = this.firstColumn;
      progress.areaLastColumn = this.lastColumn;
      progress.isSelectedLevelFinished = this.isFinished;

      // Only pawns with ShouldSave are stored. The selected index refers to this filtered list and
      // is -1 when the selected pawn isn't in it.
      var savedLevels = this.levels.Pawns.Where(pawn => pawn.ShouldSave).ToList();
      progress.levelPawns = savedLevels.Select(pawn => pawn.GetProgressData()).ToArray();
      progress.selectedLevelPawnIndex = this.selectedLevel != null ? savedLevels.IndexOf(this.selectedLevel) : -1;
      // Misc pawns are not saved.
      progress.decoratorPawns = this.decorators.Pawns.Where(pawn => pawn.ShouldSave).Select(pawn => pawn.GetProgressData()).ToArray();
      return progress;
    }

    /// <summary>
    /// A straight path between the cells.
    /// </summary>
    public MapPath AddFootstepPath(Grid.Coordinate from, Grid.Coordinate to) {
      return this.AddFootstepPath(new List<Grid.Coordinate> { from, to });
    }

    /// <summary>
    /// A path through the cells.
    /// </summary>
    public MapPath AddFootstepPath(IList<Grid.Coordinate> points) {
      var path = new GameObject("Footstep Path").AddComponent<FootstepPath>();
      path.grid = this.Grid;
      path.PathCoordinates = points;
      this.pathCreator.AddPath(path);
      return path;
    }

    /// <summary>
    /// The shortest way from one cell to another over the walkable cells of the path finder's grid graph
    /// (moving to the eight neighbouring cells), or null if there is none.
    /// </summary>
    public List<Grid.Coordinate> FindPathPoints(Grid.Coordinate from, Grid.Coordinate to) {
      // The A* grid graph is used only to tell walkable cells. The search itself is a
      // breadth-first search over map cells, so the result has the fewest steps, with a diagonal
      // counting as one step. Needs an active AstarPath.
      GridGraph graph = AstarPath.active.astarData.gridGraph;
      int minColumn = Mathf.Max(0, Mathf.Min(from.Column, to.Column) - PATH_SEARCH_EXTRA_COLUMNS);
      int maxColumn = Mathf.Max(from.Column, to.Column) + PATH_SEARCH_EXTRA_COLUMNS;

      var previous = new Dictionary<Grid.Coordinate, Grid.Coordinate>();
      var queue = new Queue<Grid.Coordinate>();
      // Mapping from to itself marks it visited and ends the backtracking below. The start cell is
      // never tested for walkability; the target must be walkable to be reached.
      previous[from] = from;
      queue.Enqueue(from);

      while (queue.Count > 0) {
        var cell = queue.Dequeue();
        if (cell.Equals(to)) {
          // Built backwards from the target, then reversed, so the list starts with from and ends
          // with to. When from equals to, the result is [from].
          var points = new List<Grid.Coordinate> { cell };
          while (!cell.Equals(from)) {
            cell = previous[cell];
            points.Add(cell);
          }
          points.Reverse();
          return points;
        }

        for (int rowStep = -1; rowStep <= 1; ++rowStep) {
          for (int columnStep = -1; columnStep <= 1; ++columnStep) {
            var next = new Grid.Coordinate(cell.Row + rowStep, cell.Column + columnStep);
            // Rows are bounded by the grid; columns only by the search window, not by the grid's
            // column count.
            if (next.Row < 0 || next.Row >= this.Grid.rows || next.Column < minColumn || next.Column > maxColumn) {
              continue;
            }
            // Cells are marked when enqueued, so each cell enters the queue at most once.
            if (previous.ContainsKey(next) || !this.IsWalkable(graph, next)) {
              continue;
            }
            previous[next] = cell;
            queue.Enqueue(next);
          }
        }
      }
      return null;
    }

    private bool IsWalkable(GridGraph graph, Grid.Coordinate cell) {
      GraphNode node = graph.GetNearest(this.Grid.GetWorldPositionOnCoordinates(cell)).node;
      return node != null && node.Walkable;
    }

    private void HandlePawnClicked(MouseClickedEvent e) {
      // Clicks from objects without a MapPawn are ignored.
      var pawn = e.sender.GetComponent<MapPawn>();
      if (pawn != null && this.LevelSelectedListeners != null) {
        this.LevelSelectedListeners(pawn, this);
      }
    }

    private MapPawnFactory GetFactoryFor(string id) {
      // The shop factory belongs to the creator and is checked before the batch's misc factory.
      // Unknown ids fall back to the level factory.
      if (this.creator.shopPawnFactory != null && this.creator.shopPawnFactory.GetIds().Contains(id)) {
        return this.creator.shopPawnFactory;
      }
      if (this.miscPawnFactory != null && this.miscPawnFactory.GetIds().Contains(id)) {
        return this.miscPawnFactory;
      }
      return this.levelPawnFactory;
    }

    /// <summary>
    /// A free cell of the batch for a new pawn; a pawn that the player walks to also needs a free cell
    /// for the player beside it.
    /// </summary>
    private Grid.Coordinate GetFreePosition(bool withPlayersSpot) {
      var taken = new List<Grid.Coordinate>();
      foreach (var container in new[] { this.levels, this.decorators, this.misc }) {
        foreach (var pawn in container.Pawns) {
          taken.Add(pawn.Positioner.GetPosition());
          if (container != this.decorators) {
            // Levels and misc pawns also block their player's cell; decorators block only their
            // own cell.
            taken.Add(pawn.PlayersPosition);
          }
        }
      }

      // For columns 10 to 19: pawns with a player's spot go in 11 to 19, decorators in 10 to 19.
      int first = withPlayersSpot ? this.firstColumn + 1 : this.firstColumn;
      return this.creator.positionRandomizer.GetRandomPosition(this.Grid.rows, first, this.lastColumn, taken);
    }
  }
}

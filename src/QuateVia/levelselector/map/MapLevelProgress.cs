namespace QuateVia.levelselector.map {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using QuateVia.ValtaNix.serialization;
  using QuateVia.ingame;
  using QuateVia.levels;
  using UnityEngine;

  /// <summary>
  /// Save data for one MapLevel. Contains path data and positions for each level and decorator pawns in that level.
  /// <para />
  ///
  /// Used for saving data to a file.
  /// </summary>
  [Serializable]
  public class MapLevelProgress : ICustomSerializable
  {
    /// <summary>
    /// Separates the id from the module number in the saved name. Ids must not contain it, or
    /// Serialize throws.
    /// </summary>
    private const char MODULE_TYPE_SEPARATOR = '|';
    /// <summary>
    /// A pawn with this module is saved as its bare id.
    /// </summary>
    private const IngameModule DEFAULT_MODULE_TYPE = IngameModule.Generic;

    [Serializable]
    public struct Pawn
    {
      public string id;
      public int row;
      public int column;
      public IngameModule module;

      /// <summary>
      /// Constructor for Pawn.
      /// </summary>
      public Pawn(string id, Grid.Coordinate position) {
        // Both constructors start with Generic. Deserialize replaces it from the saved name.
        this.id = id;
        this.row = position.Row;
        this.column = position.Column;
        this.module = IngameModule.Generic;
      }

      /// <summary>
      /// Constructor for Pawn.
      /// </summary>
      public Pawn(string id, int row, int column) {
        this.id = id;
        this.row = row;
        this.column = column;
        this.module = IngameModule.Generic;
      }

      public Grid.Coordinate Coordinate {
        get { return new Grid.Coordinate(this.row, this.column); }
      }
    }

    /// <summary>
    /// Level index, to be used when loading next level batch when user reaches the end of the visible track.
    /// </summary>
    public int index;

    /// <summary>
    /// Pawn that is the container for selected level. (-1 if not selected)
    /// </summary>
    public int selectedLevelPawnIndex;

    /// <summary>
    /// If true, this level has been selected and played, so it is completed and should be hidden.
    /// </summary>
    public bool isSelectedLevelFinished;

    /// <summary>
    /// All individual game level paths we have passed.
    /// </summary>
    [Obsolete("Map paths are no longer saved!")]
    public List<Grid.Coordinate[]> paths = new List<Grid.Coordinate[]>();

    /// <summary>
    /// All level pawns.
    /// </summary>
    public Pawn[] levelPawns;

    /// <summary>
    /// All decorator pawns.
    /// </summary>
    public Pawn[] decoratorPawns;

    /// <summary>
    /// First column in grid that this level contains. For dynamic level unloading
    /// so that after unloading isn't out of bounds in X-dir.
    /// <para>
    /// Columns in grid are X-dir, and rows are Y-dir.
    /// </para>
    /// </summary>
    public int areaFirstColumn;

    /// <summary>
    /// Last column in grid that this level contains. For dynamic level unloading.
    /// see MapLevelProgress.areaFirstColumn.
    /// </summary>
    public int areaLastColumn;

    /// <summary>
    /// Both pawn arrays stay null here, and Serialize needs both set.
    /// </summary>
    public MapLevelProgress()
    {
      this.selectedLevelPawnIndex = -1;
      this.isSelectedLevelFinished = false;
    }

    public MapLevelProgress(string levelName, int row, int column) {
      // Create a Pawn based on the given info.
      this.levelPawns = new MapLevelProgress.Pawn[1] { new MapLevelProgress.Pawn(levelName, row, column) };
      this.decoratorPawns = new MapLevelProgress.Pawn[0];
      this.selectedLevelPawnIndex = -1;
      this.isSelectedLevelFinished = false;
    }

    public GameLevel SelectedLevel {
      get {
        Pawn? pawn = this.SelectedLevelPawn;
        if (pawn != null) {
          return GameLevels.Instance.GetLevel(pawn.Value.id, true);
        } else {
          return null;
        }
      }
    }

    public Pawn? SelectedLevelPawn {
      get {
        // A missing array or an out-of-range index gives null instead of throwing.
        if (this.levelPawns == null || this.selectedLevelPawnIndex < 0 || this.selectedLevelPawnIndex >= this.levelPawns.Length) {
          return null;
        }
        return this.levelPawns[this.selectedLevelPawnIndex];
      }
    }

    public bool IsFinished {
      get { return this.isSelectedLevelFinished; }
      set { this.isSelectedLevelFinished = value; }
    }

    public byte[] Serialize() {
      using (var stream = new MemoryStream()) {
        using (var writer = new BinaryWriter(stream)) {
          // Every number is stored as Int16, so values outside -32768 to 32767 are cut to 16 bits:
          // 40000 becomes -25536.
          writer.Write((short)this.index);
          writer.Write((short)this.areaFirstColumn);
          writer.Write((short)this.areaLastColumn);
          writer.Write(this.isSelectedLevelFinished);
          writer.Write((short)this.selectedLevelPawnIndex);

          // Write pawns
          Pawn[][] pawns = new Pawn[2][] { this.levelPawns, this.decoratorPawns };
          foreach (var pawnList in pawns) {
            writer.Write((short)pawnList.Count()); // Write pawn list count
            foreach (var p in pawnList) {
              if (p.id.Contains(MODULE_TYPE_SEPARATOR))
                throw new System.ArgumentException("Pawn name must not contain "+MODULE_TYPE_SEPARATOR+" characters!");

              // For example, id "a" with module value 3 is written as "a|3".
              var entityName = p.module
                  == DEFAULT_MODULE_TYPE
                ? p.id
                : $"{p.id}{MODULE_TYPE_SEPARATOR}{(int)p.module}";

              // Written length-prefixed. ReadString reads it back as one string.
              writer.Write(entityName);
              writer.Write((short)p.row);
              writer.Write((short)p.column);
            }
          }

          writer.Flush();
        }
        return stream.ToArray();
      }
    }

    public void Deserialize(byte[] data) {
      using (var stream = new MemoryStream(data, 0, data.Length)) {
        using (var reader = new BinaryReader(stream)) {
          // Fields are read in exactly the order Serialize wrote them. The obsolete paths are
          // neither written nor read.
          this.index = reader.ReadInt16();
          this.areaFirstColumn = reader.ReadInt16();
          this.areaLastColumn = reader.ReadInt16();
          this.isSelectedLevelFinished = reader.ReadBoolean();
          // -1 (no selection) round-trips as short -1.
          this.selectedLevelPawnIndex = reader.ReadInt16();

          // Read pawns
          for (int k = 0; k < 2; ++k) {
            int count = reader.ReadInt16();
            Pawn[] pawns = new Pawn[count];
            for (int i = 0; i < count; ++i) {
              string name = reader.ReadString();
              int row = reader.ReadInt16();
              int column = reader.ReadInt16();
              var pawn = new Pawn(name, row, column);

              if (pawn.id.Contains(MODULE_TYPE_SEPARATOR))
              {
                // Only the text before the first separator is kept as id; the part after it must
                // parse as int, or int.Parse throws FormatException.
                string[] temp = pawn.id.Split(MODULE_TYPE_SEPARATOR);
                pawn.id = temp[0];
                // The cast accepts numbers that aren't defined IngameModule values.
                pawn.module = (IngameModule)int.Parse(temp[1]);
              }

              pawns[i] = pawn;
            }

            // Assign pawns based on k
            if (k == 0)
              this.levelPawns = pawns;
            else if (k == 1)
              this.decoratorPawns = pawns;
          }
        }
      }
    }

    /// <see cref="ICustomSerializable.GetCustomSerializationType()"/>
    public CustomSerializationType GetCustomSerializationType() {
      return CustomSerializationType.MAP_LEVEL_HISTORY;
    }

  }
}

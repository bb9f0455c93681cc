namespace QuateVia.levelselector.map {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using QuateVia.ValtaNix.serialization;
  using UnityEngine;

  /// <summary>
  /// The map grid on the ground plane. Columns run along x and rows along z from the grid's anchor
  /// (transform position + anchorOffset); a cell is cellSize.x wide and cellSize.y deep.
  /// Observers are notified when the size or the geometry of the grid changes.
  /// </summary>
  public class Grid : MonoBehaviour, IObservable {
    /// <summary>
    /// A value type, so equality and dictionary lookups compare row and column field by field.
    /// FindPathPoints relies on this.
    /// </summary>
    [Serializable]
    public struct Coordinate : ICustomSerializable {
      /// <summary>
      /// IsValid rejects any negative part, so (-1, 3) counts as invalid too, not only this value.
      /// </summary>
      public static readonly Coordinate Invalid = new Coordinate(-1, -1);

      [SerializeField]
      private int row;
      [SerializeField]
      private int column;

      public Coordinate(int row, int column) {
        this.row = row;
        this.column = column;
      }

      public int Row {
        get { return this.row; }
      }

      public int Column {
        get { return this.column; }
        set { this.column = value; }
      }

      public bool IsValid() {
        return this.row >= 0 && this.column >= 0;
      }

      public static Coordinate operator +(Coordinate a, Coordinate b) {
        return new Coordinate(a.row + b.row, a.column + b.column);
      }

      public static Coordinate operator -(Coordinate a, Coordinate b) {
        return new Coordinate(a.row - b.row, a.column - b.column);
      }

      /// <summary>
      /// Eight bytes: row, then column, each a little-endian Int32. Deserialize reads them back in
      /// the same order.
      /// </summary>
      public byte[] Serialize() {
        using (var stream = new MemoryStream()) {
          using (var writer = new BinaryWriter(stream)) {
            writer.Write(this.row);
            writer.Write(this.column);
          }
          return stream.ToArray();
        }
      }

      /// <summary>
      /// Data shorter than eight bytes throws EndOfStreamException.
      /// </summary>
      public void Deserialize(byte[] data) {
        using (var stream = new MemoryStream(data, 0, data.Length)) {
          using (var reader = new BinaryReader(stream)) {
            this.row = reader.ReadInt32();
            this.column = reader.ReadInt32();
          }
        }
      }

      public CustomSerializationType GetCustomSerializationType() {
        return CustomSerializationType.GRID_COORDINATE;
      }
    }

    [SerializeField]
    private int m_rows = 5;
    [SerializeField]
    private int m_columns = 10;
    [SerializeField]
    private Vector2 m_cellSize = Vector2.one;
    [SerializeField]
    private Vector3 m_anchorOffset = Vector3.zero;

    private List<IObserver> observers = new List<IObserver>();

    /// <summary>
    /// This setter and the other three notify only on a real change, so assigning the current value
    /// notifies nobody.
    /// </summary>
    public int rows {
      get { return m_rows; }
      set {
        if (m_rows != value) {
          m_rows = value;
          this.NotifyObservers();
        }
      }
    }

    public int columns {
      get { return m_columns; }
      set {
        if (m_columns != value) {
          m_columns = value;
          this.NotifyObservers();
        }
      }
    }

    public Vector2 cellSize {
      get { return m_cellSize; }
      set {
        if (m_cellSize != value) {
          m_cellSize = value;
          this.NotifyObservers();
        }
      }
    }

    public Vector3 anchorOffset {
      get { return m_anchorOffset; }
      set {
        if (m_anchorOffset != value) {
          m_anchorOffset = value;
          this.NotifyObservers();
        }
      }
    }

    /// <summary>
    /// The outer corner of cell (0, 0) on the x/z plane.
    /// </summary>
    private Vector3 Origin {
      get { return this.transform.position + m_anchorOffset; }
    }

    /// <summary>
    /// Size of square cells with which all the rows fit in the given height.
    /// </summary>
    public Vector2 CellSizeForHeight(float height) {
      // Height 10 with 5 rows gives 2 x 2 cells. With 0 rows the float division gives infinity.
      float size = height / m_rows;
      return new Vector2(size, size);
    }

    /// <summary>
    /// Bounds of the grid's cells (rows x columns).
    /// </summary>
    public Bounds GetBoundsWithoutMargins() {
      // Flat bounds with y size 0. For example, 10 columns and 5 rows of 1 x 1 cells give size
      // (10, 0, 5), centred at Origin + (5, 0, 2.5).
      var size = new Vector3(m_columns * m_cellSize.x, 0f, m_rows * m_cellSize.y);
      return new Bounds(this.Origin + size * 0.5f, size);
    }

    /// <summary>
    /// World position of the center of the cell.
    /// </summary>
    public Vector3 GetWorldPositionOnCoordinates(Coordinate coordinate) {
      // The 0.5 moves to the cell centre: column 2 with 1-wide cells gives x = Origin.x + 2.5.
      // Rows map to z, not y.
      return this.Origin + new Vector3((coordinate.Column + 0.5f) * m_cellSize.x, 0f, (coordinate.Row + 0.5f) * m_cellSize.y);
    }

    /// <summary>
    /// The cell under the world position, or Coordinate.Invalid if it is outside the grid's rows or left of it.
    /// </summary>
    public Coordinate GetCoordinatesOnWorldPosition(Vector3 position) {
      Vector3 local = position - this.Origin;
      // FloorToInt keeps positions left of the origin negative instead of rounding them into
      // column 0. Columns at or past m_columns are still returned.
      int column = Mathf.FloorToInt(local.x / m_cellSize.x);
      int row = Mathf.FloorToInt(local.z / m_cellSize.y);
      if (row < 0 || row >= m_rows || column < 0) {
        return Coordinate.Invalid;
      }
      return new Coordinate(row, column);
    }

    public void NotifyObservers() {
      // Observers are notified from a copy, so one that registers or unregisters during Notify
      // doesn't change the list being iterated.
      var currentObservers = new List<IObserver>(this.observers);
      foreach (var observer in currentObservers) {
        observer.Notify(this);
      }
    }

    public void Register(IObserver observer) {
      // Duplicates are ignored, so each observer gets one Notify per change.
      if (!this.observers.Contains(observer)) {
        this.observers.Add(observer);
      }
    }

    public bool Unregister(IObserver observer) {
      // False if the observer wasn't registered.
      return this.observers.Remove(observer);
    }
  }
}

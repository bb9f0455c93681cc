/*
 * Holds a star pattern as a flat list of points linked into one or more paths. Each path starts at
 * a root point and runs forward through Next. A looping path also links its root back to its last
 * point through Previous. The Next and Previous setters update both ends of a link. The binary
 * form is a path count, then for each path a loop flag, a point count and that many float x/y
 * pairs; ReadBinary rebuilds the links from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Prime31.GoKitLite;
using UnityEngine;
using System.Linq;

[System.Serializable]
public class StarPatternPoints : IBinarySerializable {
    public string Name {
        get { return name; }
        set { name = value; }
    }

    string name;

    [System.Serializable]
    public class Point : IBinarySerializable {
        public Point() {
            isRoot = true;
        }

        public Point(Vector2 position, Point previous = null) {
            this.Position = position;
            this.Previous = previous;
            isRoot = previous == null;
        }

        /// <summary>
        /// Used while reading, where links are attached afterwards, so root status comes from the
        /// point's place in its path, not from a Previous link.
        /// </summary>
        public Point(Vector2 position, bool isRoot) {
            this.Position = position;
            this.isRoot = isRoot;
        }

        public bool IsRoot {
            get {
                return isRoot;
            }
        }
        private bool isRoot;
        private Point next;
        private Point previous;

        public Vector2 Position {
            get;
            set;
        }

        public int PatternSize {
            get {
                int size = 1;
                // Counts from the root along Next until the chain ends or comes back to a root.
                // For a looping path of 4 points, the fourth point's Next is the root, so the
                // count stops at 4.
                for (Point point = this.Root; point.next != null && !point.next.isRoot; point = point.next)
                    size++;
                return size;
            }
        }

        public Point Next {
            get {
                return next;
            }

            set {
                // The old follower's back link is cleared first, so it no longer points here once
                // replaced.
                if (next != null)
                    next.previous = null;
                next = value;
                if (next != null)
                    next.previous = this;
            }
        }

        public Point Previous {
            get {
                return previous;
            }

            set {
                // Mirrors Next: the old predecessor loses its forward link, and the new one is
                // made to point here.
                if (previous != null)
                    previous.next = null;
                previous = value;
                if (previous != null)
                    previous.next = this;
            }
        }

        public Point Root {
            get {
                Point root = this;

                // Walks backwards until it reaches a root; it returns null if the chain ends
                // first.
                while (!root.IsRoot) {
                    if (root.previous == null)
                        return null;
                    root = root.previous;
                }

                return root;
            }
        }

        public void WriteBinary(BinaryWriter writer) {
            writer.Write(this.Position.x);
            writer.Write(this.Position.y);

            // Writing stops at a root, so a loop's closing link is not written; WriteBinary on the
            // pattern stores it as the loop flag.
            if (next != null && !next.isRoot)
                next.WriteBinary(writer);
        }

        /// <summary>
        /// Only the position is read; links between points are rebuilt by
        /// StarPatternPoints.ReadBinary.
        /// </summary>
        public void ReadBinary(BinaryReader reader) {
            var x = reader.ReadSingle();
            var y = reader.ReadSingle();

            this.Position = new Vector2(x, y);
        }
    }

    /// <summary>
    /// All points of every path, each path stored contiguously from its root.
    /// </summary>
    List<Point> points = new List<Point>();

    private StarPatternPoints() {
    }

    public StarPatternPoints(string name) {
        this.name = name;
    }

    public void WriteBinary(BinaryWriter writer) {
        var patterns = GetPatterns();
        writer.Write(patterns.Count);
        for (int i = 0; i < patterns.Count; i++) {
            // The loop flag is true when the root has a Previous link, which only looping paths
            // have.
            writer.Write(patterns[i].Previous != null);
            writer.Write(patterns[i].PatternSize);
            patterns[i].WriteBinary(writer);
        }
    }

    public void ReadBinary(BinaryReader reader) {
        int numPatterns = reader.ReadInt32();
        for (int i = 0; i < numPatterns; i++) {
            bool loop = reader.ReadBoolean();
            int numPoints = reader.ReadInt32();
            Point[] pattern = new Point[numPoints];
            for (int j = 0; j < numPoints; j++) {
                // The first point of each path is its root; each following point is linked to the
                // one before it.
                Point p = new Point(Vector2.zero, j == 0);
                p.ReadBinary(reader);
                pattern[j] = p;
                if (j > 0)
                    pattern[j - 1].Next = p;
            }

            // A single-point path is never linked to itself, even when its loop flag is set.
            if (loop && pattern.Length > 1)
                pattern[0].Previous = pattern[pattern.Length - 1];

            points.AddRange(pattern);
        }
    }

    public List<Point> GetPatterns() {
        var roots = new List<Point>();

        for (int i = 0; i < points.Count; i++) {
            if (points[i].IsRoot)
                roots.Add(points[i]);
        }

        return roots;
    }

    public List<Point> AllPoints {
        get {
            return points;
        }
    }

    public int Length {
        get {
            return points.Count;
        }
    }

    public void AddPoint(Point p) {
        this.points.Add(p);
    }

    public void RemovePattern(Point patternRoot) {
        // Removes the root, then follows Next until the path ends or loops back to a root.
        points.Remove(patternRoot);

        for (Point p = patternRoot.Next; p != null && !p.IsRoot; p = p.Next)
            points.Remove(p);
    }
}

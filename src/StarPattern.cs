/*
 * Builds a constellation of shooting stars, one star per ShootNextStar call. A pattern comes from
 * the factory, and its near-duplicate points are merged into the list of star positions. Each new
 * star takes a random free position. Progress is the number of placed stars, and setting it
 * rebuilds the stars at once without animation. When every position holds a star, the pattern's
 * paths are drawn as lines and faded in. Then the stars explode, the lines fade out, and a new
 * random pattern is loaded. Observers are told when a burst leaves no star animating, or when the
 * last exploded star is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia;
using QuateVia.ingame.stargame;
using QuateVia.sound;
using Prime31;
using Prime31.GoKitLite;
using Vectrosity;
using UnityEngine;

public class StarPattern : MonoBehaviour {
    const float PATTERN_VISIBLE_DURATION = 5f; // seconds
    static readonly float PATTERN_POINT_DISTANCE = 0.1f;

    public event AnimationFinishedHandler AnimationFinishedObservers;

    public AudioClip starBurstSound;
    public AudioClip patternCompleteSound;
    public GameObject shootingStarPrefab;
    public Texture2D starLineTexture;

    private int patternLineAlphaTweenId = -1;
    private StarPatternPointFactory factory;
    /// <summary>
    /// Keyed by the star's position in pattern-local 2D space; the keys are always taken from
    /// starPositions, and Count is the placed-star progress.
    /// </summary>
    private Dictionary<Vector2, ShootingStar> stars;
    /// <summary>
    /// The pattern's points after near-duplicates are merged; a pattern is complete when every
    /// entry here has a star.
    /// </summary>
    private List<Vector2> starPositions;
    private StarPatternPoints pattern;
    public List<TextAsset> starPatterns;
    private float _lineAlpha;
    private GameObject lineObject;
    private List<VectorLine> vectorLines;
    /// <summary>
    /// The last value assigned to Progress; it can exceed the number of positions, since
    /// UpdateProgress only uses it modulo starPositions.Count.
    /// </summary>
    private int globalProgress;

    private GameObject starContainer;
    public Camera starLineCamera;

    /// <summary>
    /// Guards AnimatePatternCompletion so a second completion callback cannot start a second set of
    /// lines while the first is still fading in.
    /// </summary>
    private bool endingAnimationRunning;

    public string PatternId {
        get {
            if (pattern == null)
                return string.Empty;
            else
                return pattern.Name;
        }
        // An empty value or an unknown name both end in a random pattern. An unknown name also
        // resets the stored progress, so the old star count is not rebuilt on the substitute
        // pattern.
        set {
            StarPatternPoints newPattern = null;
            if (!string.IsNullOrEmpty(value)) {
                try {
                    newPattern = factory.GetByAssetName(value);
                }
                catch (Exception ex) {
                    Debug.LogException(ex);
                    Debug.LogError("Resetting pattern progress.");
                    Progress = 0;
                }
            }

            if (newPattern == null)
                newPattern = factory.GetRandom();

            pattern = newPattern;
            // Positions are recomputed for the new pattern before UpdateProgress, which adds or
            // removes stars against them.
            starPositions = FilterOutNearPoints(pattern, PATTERN_POINT_DISTANCE);

            UpdateProgress();
        }
    }

    public int Progress {
        get {
            // This returns the number of stars, not globalProgress. For example, setting 12 on a
            // pattern with 10 positions leaves 2 stars, so reading it back gives 2.
            if (stars == null)
                return 0;
            return stars.Count;
        }
        set {
            // Assignments made before Awake has created the dictionary are ignored.
            if (stars != null) {
                globalProgress = value;
                UpdateProgress();
            }
        }
    }

    public int StarsLeft {
        get {
            if (stars == null || starPositions == null)
                return 0;
            return starPositions.Count - stars.Count;
        }
    }

    public bool IsComplete {
        get {
            if (stars == null || starPositions == null)
                return false;
            return stars.Count == starPositions.Count;
        }
    }

    public bool IsAnimating {
        get {
            if (stars != null)
                foreach (ShootingStar star in stars.Values) {
                    if (star.IsAnimating)
                        return true;
                }
            return false;
        }
    }

    /// <summary>
    /// The fade tweens below refer to this property by the string "LineAlpha". Setting it recolours
    /// every current line to white at that alpha. vectorLines only exists once
    /// AnimatePatternCompletion has run.
    /// </summary>
    public float LineAlpha {
        get {
            return _lineAlpha;
        }
        set {
            _lineAlpha = value;
            var lineColor = new Color(1, 1, 1, _lineAlpha);
            for (int i = 0; i < vectorLines.Count; i++) {
                VectorLine line = vectorLines[i];
                line.color = lineColor;
            }
        }
    }

    private void Awake() {
        // The factory must exist before PatternId is assigned, because the PatternId setter loads
        // patterns through it.
        factory = new StarPatternPointFactory(starPatterns);
        starPositions = new List<Vector2>();
        stars = new Dictionary<Vector2, ShootingStar>();

        starContainer = new GameObject("Stars");
        starContainer.transform.parent = transform;
    }

    private void OnDestroy() {
        // Stops the stored fade-in tween if it is still active when this object is destroyed.
        if (GoKitLite.instance != null && GoKitLite.instance.isTweenActive(patternLineAlphaTweenId))
            GoKitLite.instance.stopTween(patternLineAlphaTweenId);
    }

    /// <summary>
    /// Filters the <see cref="StarPatternPoints.Point"/>s of the given pattern by merging points that are
    /// on the same (or very close) location. Repetitive points are replaced by a single instance. 
    /// </summary>
    /// <param name="pattern">The pattern containing the points</param>
    /// <param name="distance">Points that are on the same location are considered overlapping if their distance is smaller than this</param>
    /// <returns>The new points</returns>
    private static List<Vector2> FilterOutNearPoints(StarPatternPoints pattern, float distance) {
        // Keys are exact positions, so points with identical coordinates collapse into a single
        // key through the ContainsKey check below.
        var uniquePoints = new Dictionary<Vector2, List<Vector2>>(pattern.AllPoints.Count());
        var allPoints = pattern.AllPoints.Select(x => x.Position).ToList();

        // Figure out which points are overlapping each other
        for (int eachPoint = 0; eachPoint < allPoints.Count(); eachPoint++) {
            var source = allPoints[eachPoint];
            if (!uniquePoints.ContainsKey(source)) {
                var epsilonNear = new List<Vector2>();
                // Only later points are examined, so a near pair is recorded on the earlier point
                // alone. For example, (0,0), (0.05,0) and (1,0) give (0,0) one neighbour and the
                // other two none.
                for (int otherPoint = eachPoint + 1; otherPoint < allPoints.Count(); otherPoint++) {
                    var other = allPoints[otherPoint];
                    if (other != source && Vector2.Distance(other, source) <= distance && !epsilonNear.Contains(other))
                        epsilonNear.Add(other);
                }
                uniquePoints.Add(source, epsilonNear);
            }
        }

        // Repeatedly filter out overlapping points
        var tempIndices = new List<int>(uniquePoints.Count);
        while (true) {
            int maxValue = 0;
            tempIndices.Clear();

            // Gather points that have max neighbors
            for (int pointIndex = 0; pointIndex < uniquePoints.Count; pointIndex++) {
                // Indices refer to the Keys enumeration order; that order is stable here because
                // the dictionary is not changed until the removal at the end of each pass.
                var point = uniquePoints.Keys.ElementAt(pointIndex);
                var numNeighbors = uniquePoints[point].Count;
                if (numNeighbors < maxValue)
                    continue;
                if (numNeighbors > maxValue) {
                    tempIndices.Clear();
                    maxValue = numNeighbors;
                }
                tempIndices.Add(pointIndex);
            }

            // Done when no points left or max neighbors is zero (no points are overlapping)
            if (maxValue == 0)
                return new List<Vector2>(uniquePoints.Keys);

            // Filter down the points that have max neighbor count by removing points that are furtherest from any other point
            // This prevents removing neighbors if for instance there is multiple points in the center of the pattern
            // that happen to have max neighbors
            float maxDistance = 0;
            var tempIndex = 0;
            for (int candidateIndex = 0; candidateIndex < tempIndices.Count; candidateIndex++) {
                var candidatePos = uniquePoints.Keys.ElementAt(tempIndices[candidateIndex]);
                float minDistance = float.PositiveInfinity;
                for (int otherPointIndex = 0; otherPointIndex < uniquePoints.Count; otherPointIndex++) {
                    // Distances are measured only to non-candidates. When every remaining point is
                    // a candidate, none is skipped, so each candidate's distance to itself, 0, is
                    // included and candidate 0 is the one removed.
                    if ((tempIndices.Count != uniquePoints.Count) && tempIndices.Contains(otherPointIndex))
                        continue;
                    float distanceToOther = Vector2.Distance(candidatePos, uniquePoints.Keys.ElementAt(otherPointIndex));
                    if (distanceToOther < minDistance) {
                        minDistance = distanceToOther;
                        // This candidate can no longer beat the best one found so far, so the rest
                        // of its distances need not be checked.
                        if (minDistance < maxDistance)
                            break;
                    }
                }
                // On equal distances the earlier candidate is kept. In the example above, (0,0) is
                // the only candidate; its nearest non-candidate is 0.05 away, so it is removed.
                // The next pass finds no neighbours and returns (0.05,0) and (1,0).
                if (minDistance > maxDistance) {
                    maxDistance = minDistance;
                    tempIndex = candidateIndex;
                }
            }

            Vector2 filterOutPosition = uniquePoints.Keys.ElementAt(tempIndices[tempIndex]);

            // Remove all instances of the point
            uniquePoints.Remove(filterOutPosition);
            foreach (var point in uniquePoints.Values) {
                // Dropping the removed point from every neighbour list lowers the counts used in
                // the next pass.
                point.Remove(filterOutPosition);
            }
        }
    }

    private void UpdateProgress() {
        if (pattern != null && pattern.Length > 0) {
            // The target is the stored progress wrapped to the pattern. For example, 23 with 10
            // positions gives 3 stars; stars are added or randomly removed until the count
            // matches.
            var currentProgress = globalProgress % starPositions.Count;
            // A snapshot of the keys, so a random key can be drawn and dropped without enumerating
            // the dictionary while it changes.
            var keys = new List<Vector2>(stars.Keys);

            while (currentProgress != stars.Count) {
                if (currentProgress > stars.Count) {
                    var newStar = CreateStar();
                    // Restored stars appear directly at their target without being shot.
                    newStar.gameObject.transform.position = newStar.targetPosition;
                }
                else if (currentProgress < stars.Count) {
                    var keyToDestroy = keys[RandRange.RandInt(0, keys.Count)];
                    Destroy(stars[keyToDestroy].gameObject);
                    stars.Remove(keyToDestroy);
                    keys.Remove(keyToDestroy);
                }
            };
        }
    }

    private void AnimatePatternCompletion() {
        if (IsComplete && !endingAnimationRunning) {
            endingAnimationRunning = true;

            lineObject = new GameObject("StarLine");
            lineObject.transform.parent = transform;
            lineObject.transform.localPosition = Vector3.zero;
            lineObject.layer = LayerMask.NameToLayer("Mid Depth");

            vectorLines = new List<VectorLine>();

            SoundEngine.Instance.Play(starBurstSound, 1f, 1);

            // Points are grouped by their path root. GroupBy keeps the stored order, so each group
            // lists its path from root to last point as ReadBinary added them.
            var stuffs = pattern.AllPoints.GroupBy(p => p.Root, p => p);
            var transparent = new Color(1, 1, 1, 0);

            VectorLine.SetCamera3D(starLineCamera);

            foreach (var paths in stuffs) {
                var pathObj = new GameObject("Path " + paths.Key.Position);
                pathObj.transform.parent = lineObject.transform;
                pathObj.transform.localPosition = Vector3.zero;
                pathObj.transform.localScale = Vector3.one;
                pathObj.layer = lineObject.layer;

                // A root with a Previous link marks a looping path; the first point is appended
                // again to draw the closing segment.
                bool loop = paths.First().Previous != null;

                var pathPoints = new List<Vector3>();
                for (int i = 0; i < paths.Count(); i++) {
                    Vector3 pos = paths.ElementAt(i).Position;
                    pathPoints.Add(pos);
                }
                if (loop) {
                    Vector2 first = paths.First().Position;
                    pathPoints.Add(first);
                }

                // Each path becomes one continuous textured line of width 10.
                var vectorLine = new VectorLine("Path " + paths.Key.Position, pathPoints, starLineTexture, 10, LineType.Continuous, Joins.Fill);
                vectorLine.continuousTexture = false;
                // Lines start fully transparent; the tween below raises LineAlpha to 0.5 over
                // PATTERN_VISIBLE_DURATION (5 seconds), then the stars explode.
                vectorLine.color = transparent;
                vectorLines.Add(vectorLine);
                vectorLine.Draw();

                VectorManager.ObjectSetup(pathObj, vectorLine, Visibility.Dynamic, Brightness.Off);
            }

            var anim = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "LineAlpha", 0.5f), PATTERN_VISIBLE_DURATION)
                                        .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            anim.setCompletionHandler(delegate(Transform obj) {
                endingAnimationRunning = false;
                ExplodeStars();
            });
            // Only this fade-in tween id is kept, for OnDestroy.
            patternLineAlphaTweenId = anim.getId();
        }
    }

    private void ExplodeStars() {
        // Each explosion later calls HandleStarExplosionFinishing, which empties the dictionary
        // one star at a time.
        foreach (var star in stars.Values) {
            star.Explode();
        }

        // The lines fade from their current alpha to 0 over 1 second, and only then is the line
        // object destroyed.
        GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "LineAlpha", 0), 1)
                          .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
                          .setCompletionHandler(delegate(Transform obj) {
            HandleLineFadeFinishing();
        });
        SoundEngine.Instance.Play(patternCompleteSound, 0.75f, 1);
    }

    private void HandleLineFadeFinishing() {
        Destroy(lineObject);
        // The next pattern is drawn at random, and the factory avoids repeating the previous asset
        // when it has at least two. The old stars are removed separately, as their explosions
        // finish.
        pattern = factory.GetRandom();
        starPositions = FilterOutNearPoints(pattern, PATTERN_POINT_DISTANCE);
    }

    private void HandleStarExplosionFinishing(ShootingStar star) {
        // The star is found by value because the callback gives the star but not its position key.
        stars.Remove(stars.First(kvp => kvp.Value == star).Key);
        Destroy(star.gameObject);

        // The last removed star ends the completion sequence, so this is where observers learn
        // that a full pattern has finished.
        if (stars.Count == 0 && AnimationFinishedObservers != null)
            AnimationFinishedObservers();
    }

    private void HandleStarCreationFinishing(ShootingStar star) {
        // A burst that completes the pattern starts the completion animation instead of notifying
        // observers; their notification comes after the explosions.
        if (IsComplete) {
            AnimatePatternCompletion();
        }
        else {
            // While any star is still in flight, observers are not told; the last burst to finish
            // sends the notification.
            foreach (var aStar in stars.Values) {
                if (aStar.IsAnimating)
                    return;
            }
            if (AnimationFinishedObservers != null)
                AnimationFinishedObservers();
        }
    }

    private ShootingStar CreateStar() {
        if (!IsComplete) {
            // Free positions are the merged pattern positions that have no star yet; one is picked
            // uniformly at random.
            var possibleStars = starPositions.Except(stars.Keys);
            var position = possibleStars.ElementAt(RandRange.RandInt(0, possibleStars.Count()));
            var starObj = (GameObject)Instantiate(shootingStarPrefab);
            starObj.ChangeLayerRecursively(LayerMask.NameToLayer("Mid Depth"));
            starObj.transform.parent = starContainer.transform;
            var star = starObj.GetComponent<ShootingStar>();
            star.BurstAnimationFinishedObservers += HandleStarCreationFinishing;
            star.ExplosionAnimationFinishedObservers += HandleStarExplosionFinishing;
            // Pattern-local x and y are converted to world space; the resulting z is then replaced
            // by this object's z, so every star sits in the pattern's plane.
            var newPos = this.transform.TransformPoint(new Vector3(position.x, position.y, starObj.transform.position.z));
            star.targetPosition = new Vector3(newPos.x, newPos.y, transform.position.z);
            stars.Add(position, star);

            return star;
        }
        return null;
    }

    public ShootingStar ShootNextStar() {
        // Callers need IsComplete to be false, because CreateStar returns null when every position
        // is taken.
        var star = CreateStar();
        star.Shoot();
        return star;
    }
}

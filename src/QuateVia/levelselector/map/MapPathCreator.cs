namespace QuateVia.levelselector.map {
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;

  /// <summary>
  /// The paths of a level batch: a fading set of paths whose progress can be animated.
  /// </summary>
  public class MapPathCreator : MapObjectContainer<MapPath> {
    public float progressDuration = 1f;

    /// <summary>
    /// The paths that still exist (a walked path is destroyed when the walk ends).
    /// </summary>
    public IList<MapPath> Paths {
      get {
        // Destroyed paths compare equal to null in Unity, so walked paths that were destroyed are
        // dropped here before the list is handed out.
        this.containerObjects.RemoveAll(path => path == null);
        return this.containerObjects;
      }
    }

    public void AddPath(MapPath path) {
      this.AddObject(path);
    }

    /// <summary>
    /// Animates the progress of the given paths to the value in progressDuration seconds.
    /// </summary>
    public IEnumerator ProgressTo(float progress, IList<MapPath> paths) {
      // The paths are copied so that changes to the caller's list during the animation don't
      // change which paths are animated. Each path starts from its own current progress.
      var targets = new List<MapPath>(paths);
      var startProgress = new List<float>(targets.Count);
      foreach (var path in targets) {
        startProgress.Add(path.Progress);
      }

      float startTime = Time.time;
      float t = 0f;
      while (t < 1f) {
        // A duration of zero or less finishes in one step and avoids dividing by zero. Example:
        // with a duration of 1, after 0.25 s t is 0.25, and a path going from 0 to 1 stands at
        // 0.25.
        t = this.progressDuration > 0f ? Mathf.Clamp01((Time.time - startTime) / this.progressDuration) : 1f;
        for (int i = 0; i < targets.Count; ++i) {
          // A path destroyed during the animation is skipped.
          if (targets[i] != null) {
            targets[i].Progress = Mathf.Lerp(startProgress[i], progress, t);
          }
        }
        // The last pass sets the exact target, and the routine ends without waiting another frame.
        if (t < 1f) {
          yield return null;
        }
      }
    }

    protected override float GetAlpha(MapPath path) {
      // Only the first renderer is read. A path without any renderer reports the container's
      // current alpha.
      var renderer = path.GetComponentInChildren<Renderer>();
      if (renderer == null) {
        return this.currentAlpha;
      }
      var spriteRenderer = renderer as SpriteRenderer;
      return spriteRenderer != null ? spriteRenderer.color.a : renderer.material.color.a;
    }

    protected override void SetAlpha(MapPath path, float alpha) {
      // Inactive children are included, so hidden parts also get the alpha.
      foreach (var renderer in path.GetComponentsInChildren<Renderer>(true)) {
        var spriteRenderer = renderer as SpriteRenderer;
        if (spriteRenderer != null) {
          var color = spriteRenderer.color;
          color.a = alpha;
          spriteRenderer.color = color;
        } else {
          var color = renderer.material.color;
          color.a = alpha;
          renderer.material.color = color;
        }
      }
    }
  }
}

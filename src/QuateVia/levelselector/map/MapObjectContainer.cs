namespace QuateVia.levelselector.map {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Prime31.GoKitLite;
  using UnityEngine;

  /// <summary>
  /// Owns its objects: AddObject reparents them and Remove and Clear destroy them. Fades tween the
  /// Alpha property by name through GoKitLite.
  /// </summary>
  public abstract class MapObjectContainer<T> : MonoBehaviour where T : MonoBehaviour {
    /// <summary>
    /// -1 until the first tween is started.
    /// </summary>
    protected int alphaTween = -1;
    /// <summary>
    /// The objects the latest fade applies to. While null, Alpha changes every object.
    /// </summary>
    protected IList<T> alphaTargets;
    protected float currentAlpha = 1f;
    protected bool destroyAlphaTargetsAfterFading;
    protected List<T> containerObjects = new List<T>();

    protected abstract float GetAlpha(T containerObject);

    protected abstract void SetAlpha(T containerObject, float alpha);

    public float Alpha {
      get { return this.currentAlpha; }
      set {
        // Ignore if the change is too small
        if (Math.Abs(this.currentAlpha - value) > Mathf.Epsilon) {
          for (int i = 0; i < this.containerObjects.Count; ++i) {
            // After a fade only its targets follow Alpha. After Clear the list is empty, not null,
            // so Alpha changes no object until the next fade.
            if (this.alphaTargets == null || this.alphaTargets.Contains(this.containerObjects[i])) {
              this.SetAlpha(this.containerObjects[i], value);
            }
          }
          this.currentAlpha = value;
        }
      }
    }

    public int Count {
      get { return this.containerObjects.Count; }
    }

    public T this[int i] {
      get { return this.containerObjects[i]; }
      set { this.containerObjects[i] = value; }
    }

    /// <summary>
    /// Clears this container of all it's stored objects, which are also destroyed.
    /// </summary>
    public void Clear() {
      // Stops the running tween before its objects are destroyed.
      GoKitLite.instance.stopTween(this.alphaTween, false);
      if (this.alphaTargets != null) {
        this.alphaTargets.Clear();
      }
      foreach (var obj in this.containerObjects) {
        // Destroy takes effect at the end of the frame, but the objects leave the list at once.
        Destroy(obj.gameObject);
      }
      this.containerObjects.Clear();
    }

    /// <summary>
    /// Fades out objects from this container. Set destroyAfter to true
    /// to destroy the faded out objects after the fade has completed.
    /// </summary>
    public IEnumerator FadeOutAll(float duration = 0f, bool destroyAfter = false) {
      yield return StartCoroutine(
        SetAlpha(0f, duration, this.containerObjects, destroyAfter)
      );
    }

    /// <summary>
    /// Fades in all objects in this container.
    /// </summary>
    public IEnumerator FadeInAll(float duration = 0f) {
      yield return StartCoroutine(
        SetAlpha(1f, duration, this.containerObjects)
      );
    }

    /// <summary>
    /// Fades out only given objects in this container.
    /// </summary>
    /// <param name="onlyObjects">The objects to be faded out.</param>
    public IEnumerator FadeOutOnly(IList<T> onlyObjects, float duration = 0f, bool destroyAfter = false) {
      yield return StartCoroutine(
        SetAlpha(0f, duration, onlyObjects, destroyAfter)
      );
    }

    /// <summary>
    /// Fades in only given objects in this container.
    /// </summary>
    /// <param name="onlyObjects">The objects to be faded in.</param>
    public IEnumerator FadeInOnly(IList<T> onlyObjects, float duration = 0f) {
      yield return StartCoroutine(
        SetAlpha(1f, duration, onlyObjects)
      );
    }

    /// <summary>
    /// Fades out all objects in this container except these given ones.
    /// </summary>
    /// <param name="exceptObjects">The objects to not be faded out.</param>
    public IEnumerator FadeOutExcept(IList<T> exceptObjects, float duration = 0f, bool destroyAfter = false) {
      // Computed once when the fade starts: objects added later aren't faded, and Except also
      // drops duplicates.
      var targetObjects = this.containerObjects.Except(exceptObjects).ToList();
      yield return StartCoroutine(
        SetAlpha(0f, duration, targetObjects, destroyAfter)
      );
    }

    /// <summary>
    /// Fades in all objects in this container except these given ones.
    /// </summary>
    /// <param name="exceptObjects">The objects to not be faded in.</param>
    public IEnumerator FadeInExcept(IList<T> exceptObjects, float duration = 0f) {
      var targetObjects = this.containerObjects.Except(exceptObjects).ToList();
      yield return StartCoroutine(
        SetAlpha(1f, duration, targetObjects)
      );
    }

    private IEnumerator SetAlpha(float alpha, float duration, IList<T> targetObjects, bool destroyAfter = false) {
      // Do nothing if the list has been emptied
      if (targetObjects != null && targetObjects.Count == 0) {
        yield break;
      }

      this.destroyAlphaTargetsAfterFading = destroyAfter;
      // A new fade stops the previous tween.
      GoKitLite.instance.stopTween(this.alphaTween, false);
      this.alphaTargets = new List<T>(targetObjects);
      // Starts from the first target's current alpha. Assigning the field bypasses the setter, so
      // nothing is reapplied.
      this.currentAlpha = this.GetAlpha(this.alphaTargets[0]);
      // Instantly change alpha to the desired value if duration is zero.
      if (duration == 0) {
        // If the first target already has this alpha, the setter changes no object, even targets
        // with a different alpha.
        this.Alpha = alpha;
      } else {
        // Create float transition tween and wait for it to end.
        this.alphaTween = GoKitLite.instance.propertyTween(
          new FloatTweenProperty(this, "Alpha", alpha, false),
          duration
        ).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
        // Polls once per frame until the tween ends or is stopped.
        while (GoKitLite.instance.isTweenActive(this.alphaTween)) {
          yield return null;
        }
      }

      // Destroy if requested
      if (this.destroyAlphaTargetsAfterFading) {
        // Iterates backwards so RemoveAt doesn't shift entries still to be visited.
        for (int i = this.containerObjects.Count - 1; i >= 0; --i) {
          var targetObj = this.containerObjects[i];
          if (this.alphaTargets.Contains(targetObj)) {
            Destroy(targetObj.gameObject);
            this.containerObjects.RemoveAt(i);
          }
        }
      }
    }

    /// <summary>
    /// Removes the object at given index from this container and destroys it.
    /// </summary>
    /// <param name="index">Index in this container that is removed.</param>
    protected void RemoveObjectAt(int index) {
      // The index must be in range.
      Destroy(this.containerObjects[index].gameObject);
      this.containerObjects.RemoveAt(index);
    }

    /// <summary>
    /// Removes given object from this container and destroys it.
    /// </summary>
    /// <returns>True if removed, false if not found in this container.</returns>
    protected bool RemoveObject(T containerObject) {
      int index = this.containerObjects.IndexOf(containerObject);
      if (index >= 0) {
        this.RemoveObjectAt(index);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Adds a new object to this container.
    /// </summary>
    protected void AddObject(T containerObject) {
      // Null is ignored. Setting parent keeps the object's world position.
      if (containerObject != null) {
        containerObject.transform.parent = this.transform;
        this.containerObjects.Add(containerObject);
      }
    }
  }
}

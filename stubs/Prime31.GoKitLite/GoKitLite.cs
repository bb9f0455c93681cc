// Stand-in for Prime31's GoKitLite tween engine: position, rotation, scale, colour, custom-action and property tweens run on the frame loop (Time.deltaTime) with delay and easing, and call their completion handlers at the end.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace Prime31.GoKitLite
{
    public class GoKitLite : MonoBehaviour
    {
        public class Tween
        {
            internal enum TweenType { Position, LocalPosition, Rotation, LocalRotation, Scale, Color, Action, Property }

            internal int id;
            internal Transform transform;
            internal TweenType tweenType;
            internal float duration, delay, elapsedTime;
            internal bool isPaused;
            internal Func<float, float, float> easeFunction = GoKitLiteEasing.Linear.EaseNone;
            internal Action<Transform> onComplete;
            internal Action<Transform, float> customAction;
            internal ITweenable propertyTween;
            internal Vector3 startVector, targetVector;
            internal Color startColor, targetColor;
            internal Material[] materials;
            internal string materialProperty;

            public Tween setEaseFunction(Func<float, float, float> easeFunction) { this.easeFunction = easeFunction; return this; }
            public Tween setDelay(float delay) { this.delay = delay; return this; }
            public Tween setCompletionHandler(Action<Transform> onComplete) { this.onComplete = onComplete; return this; }
            public int getId() => id;

            // Reads the start value now, as GoKitLite does when a tween is created; a relative target is an offset from it.
            internal void Prepare(bool isRelative)
            {
                switch (tweenType)
                {
                    case TweenType.Position: startVector = transform.position; break;
                    case TweenType.LocalPosition: startVector = transform.localPosition; break;
                    case TweenType.Rotation: startVector = transform.eulerAngles; break;
                    case TweenType.LocalRotation: startVector = transform.localEulerAngles; break;
                    case TweenType.Scale: startVector = transform.localScale; break;
                    case TweenType.Color:
                        startColor = materials.Length > 0 ? materials[0].GetColor(materialProperty) : Color.white;
                        if (isRelative) targetColor += startColor;
                        return;
                    case TweenType.Property: propertyTween.prepareForUse(); return;
                    default: return;
                }
                if (isRelative) targetVector += startVector;
            }

            // The target is gone when its transform (or the object a property tween drives) has been destroyed.
            internal bool TargetDestroyed =>
                tweenType == TweenType.Property ? propertyTween is AbstractTweenProperty p && p.TargetDestroyed : (object)transform != null && transform == null;

            // Advances the tween; returns true once it has reached its end.
            internal bool Tick(float deltaTime)
            {
                if (isPaused) return false;
                if (delay > 0f)
                {
                    delay -= deltaTime;
                    if (delay > 0f) return false;
                    deltaTime = -delay;
                    delay = 0f;
                }
                elapsedTime = Math.Min(elapsedTime + deltaTime, duration);
                Apply(duration > 0f ? easeFunction(elapsedTime, duration) : 1f);
                return elapsedTime >= duration;
            }

            internal void Complete() { elapsedTime = duration; Apply(duration > 0f ? easeFunction(duration, duration) : 1f); }

            void Apply(float t)
            {
                Vector3 v = Vector3.LerpUnclamped(startVector, targetVector, t);
                switch (tweenType)
                {
                    case TweenType.Position: transform.position = v; break;
                    case TweenType.LocalPosition: transform.localPosition = v; break;
                    case TweenType.Rotation: transform.eulerAngles = v; break;
                    case TweenType.LocalRotation: transform.localEulerAngles = v; break;
                    case TweenType.Scale: transform.localScale = v; break;
                    case TweenType.Color:
                        Color c = Color.LerpUnclamped(startColor, targetColor, t);
                        foreach (var m in materials) if (m != null) m.SetColor(materialProperty, c);
                        break;
                    case TweenType.Action: customAction(transform, t); break;
                    case TweenType.Property: propertyTween.tick(t); break;
                }
            }
        }

        static GoKitLite _instance;
        static int s_NextId;
        readonly List<Tween> _activeTweens = new List<Tween>();

        static GoKitLite() => PlayerLoop.AfterReset += () => _instance = null;

        // The one GoKitLite of the running game, created (and kept across scene loads) on first use.
        public static GoKitLite instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = FindObjectOfType<GoKitLite>();
                    if (!_instance)
                    {
                        var go = new GameObject("GoKitLite");
                        _instance = go.AddComponent<GoKitLite>();
                        DontDestroyOnLoad(go);
                    }
                }
                return _instance;
            }
        }

        public static bool HasInstance => _instance != null;

        void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (var tween in _activeTweens.ToArray())
            {
                if (!_activeTweens.Contains(tween)) continue;
                if (tween.TargetDestroyed) { _activeTweens.Remove(tween); continue; }
                try
                {
                    if (!tween.Tick(deltaTime)) continue;
                    _activeTweens.Remove(tween);
                    tween.onComplete?.Invoke(tween.transform);
                }
                catch (Exception e)
                {
                    _activeTweens.Remove(tween);
                    Debug.LogException(e, this);
                }
            }
        }

        Tween Add(Transform trans, float duration, Tween.TweenType type, Vector3 target, bool isRelativeTween)
        {
            var tween = new Tween { id = ++s_NextId, transform = trans, duration = duration, tweenType = type, targetVector = target };
            if (type != Tween.TweenType.Action && type != Tween.TweenType.Property) tween.Prepare(isRelativeTween);
            _activeTweens.Add(tween);
            return tween;
        }

        public Tween positionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false) =>
            Add(trans, duration, Tween.TweenType.Position, targetPosition, isRelativeTween);

        public Tween localPositionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false) =>
            Add(trans, duration, Tween.TweenType.LocalPosition, targetPosition, isRelativeTween);

        // From tweens put the object at the given value at once and tween it back to where it was.
        public Tween positionFrom(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
        {
            Vector3 current = trans.position;
            trans.position = isRelativeTween ? current + targetPosition : targetPosition;
            return positionTo(trans, duration, current);
        }

        public Tween rotationTo(Transform trans, float duration, Vector3 targetEulers, bool isRelativeTween = false) =>
            Add(trans, duration, Tween.TweenType.Rotation, targetEulers, isRelativeTween);

        public Tween localRotationTo(Transform trans, float duration, Vector3 targetEulers, bool isRelativeTween = false) =>
            Add(trans, duration, Tween.TweenType.LocalRotation, targetEulers, isRelativeTween);

        public Tween scaleTo(Transform trans, float duration, Vector3 targetScale, bool isRelativeTween = false) =>
            Add(trans, duration, Tween.TweenType.Scale, targetScale, isRelativeTween);

        public Tween scaleFrom(Transform trans, float duration, Vector3 targetScale, bool isRelativeTween = false)
        {
            Vector3 current = trans.localScale;
            trans.localScale = isRelativeTween ? current + targetScale : targetScale;
            return scaleTo(trans, duration, current);
        }

        // Tweens the colour property of the transform's renderer material (with includeChildren, of every renderer below it too).
        public Tween colorTo(Transform trans, float duration, Color targetColor, string materialProperty = "_Color", bool isRelativeTween = false, bool includeChildren = false)
        {
            var renderers = includeChildren ? trans.GetComponentsInChildren<Renderer>() : trans.GetComponents<Renderer>();
            var materials = new Material[renderers.Length];
            for (int i = 0; i < renderers.Length; i++) materials[i] = renderers[i].material;
            var tween = new Tween { id = ++s_NextId, transform = trans, duration = duration, tweenType = Tween.TweenType.Color, targetColor = targetColor, materials = materials, materialProperty = materialProperty };
            tween.Prepare(isRelativeTween);
            _activeTweens.Add(tween);
            return tween;
        }

        // Calls the action every frame with the transform and the eased time (0..1).
        public Tween customAction(Transform trans, float duration, Action<Transform, float> action, bool isRelativeTween = false)
        {
            var tween = Add(trans, duration, Tween.TweenType.Action, Vector3.zero, isRelativeTween);
            tween.customAction = action;
            return tween;
        }

        public Tween propertyTween(ITweenable propertyTween, float duration, float delay = 0f, Func<float, float, float> easeFunction = null, bool isRelativeTween = false)
        {
            var tween = new Tween { id = ++s_NextId, duration = duration, delay = delay, tweenType = Tween.TweenType.Property, propertyTween = propertyTween };
            if (easeFunction != null) tween.easeFunction = easeFunction;
            tween.Prepare(isRelativeTween);
            _activeTweens.Add(tween);
            return tween;
        }

        // Stops the tween; with bringToCompletion it is first set to its end value and its completion handler runs.
        public bool stopTween(int id, bool bringToCompletion = false)
        {
            var tween = _activeTweens.Find(t => t.id == id);
            if (tween == null) return false;
            _activeTweens.Remove(tween);
            if (bringToCompletion && !tween.TargetDestroyed)
            {
                tween.Complete();
                tween.onComplete?.Invoke(tween.transform);
            }
            return true;
        }

        public void stopAllTweens(bool bringToCompletion = false)
        {
            foreach (var tween in _activeTweens.ToArray()) stopTween(tween.id, bringToCompletion);
        }

        public bool isTweenActive(int id) => _activeTweens.Exists(t => t.id == id);

        public void setTweenPauseState(int id, bool isPaused)
        {
            var tween = _activeTweens.Find(t => t.id == id);
            if (tween != null) tween.isPaused = isPaused;
        }
    }
}

// Stand-in for GoKitLite's TweenFlow: starts GoKitLite tweens at given times after start() and calls its completion handler when all have finished.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.GoKitLite
{
    public class TweenFlow
    {
        readonly List<KeyValuePair<float, Func<GoKitLite.Tween>>> _tweens = new List<KeyValuePair<float, Func<GoKitLite.Tween>>>();
        Action _onComplete;

        // actionFunc creates the tween when startTime seconds of the flow have passed.
        public TweenFlow add(float startTime, Func<GoKitLite.Tween> actionFunc)
        {
            _tweens.Add(new KeyValuePair<float, Func<GoKitLite.Tween>>(startTime, actionFunc));
            return this;
        }

        public TweenFlow setCompletionHandler(Action onComplete)
        {
            _onComplete = onComplete;
            return this;
        }

        // Run as a coroutine.
        public IEnumerator start()
        {
            _tweens.Sort((a, b) => a.Key.CompareTo(b.Key));
            var ids = new List<int>();
            float elapsed = 0f;
            int next = 0;
            while (true)
            {
                for (; next < _tweens.Count && _tweens[next].Key <= elapsed; next++) ids.Add(_tweens[next].Value().getId());
                if (next >= _tweens.Count && !ids.Exists(id => GoKitLite.instance.isTweenActive(id))) break;
                yield return null;
                elapsed += Time.deltaTime;
            }
            _onComplete?.Invoke();
        }
    }
}

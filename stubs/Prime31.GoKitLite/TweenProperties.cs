// Stand-in for GoKitLite's property tweens (ITweenable, FloatTweenProperty, Vector3TweenProperty): drive a public float or Vector3 property of any object by reflection.
using System;
using System.Reflection;
using UnityEngine;

namespace Prime31.GoKitLite
{
    public interface ITweenable
    {
        // Reads the start value; called when the tween is created.
        void prepareForUse();
        // Sets the value for the eased time (0 = start, 1 = end).
        void tick(float easedTime);
    }

    public abstract class AbstractTweenProperty
    {
        protected readonly object _target;
        protected readonly PropertyInfo _property;
        protected readonly bool _isRelative;

        protected AbstractTweenProperty(object target, string propertyName, bool isRelative)
        {
            _target = target;
            _isRelative = isRelative;
            _property = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (_property == null || !_property.CanRead || !_property.CanWrite)
                throw new ArgumentException("No public read/write property '" + propertyName + "' on " + target.GetType().Name);
        }

        // A property of a destroyed Unity object is no longer tweened.
        internal bool TargetDestroyed => _target is UnityEngine.Object o && o == null;
    }

    public class FloatTweenProperty : AbstractTweenProperty, ITweenable
    {
        readonly float _endValue;
        float _startValue, _targetValue;

        public FloatTweenProperty(object target, string propertyName, float endValue, bool isRelative = false) : base(target, propertyName, isRelative) => _endValue = endValue;

        public void prepareForUse()
        {
            _startValue = (float)_property.GetValue(_target);
            _targetValue = _isRelative ? _startValue + _endValue : _endValue;
        }

        public void tick(float easedTime) => _property.SetValue(_target, _startValue + (_targetValue - _startValue) * easedTime);
    }

    public class Vector3TweenProperty : AbstractTweenProperty, ITweenable
    {
        readonly Vector3 _endValue;
        Vector3 _startValue, _targetValue;

        public Vector3TweenProperty(object target, string propertyName, Vector3 endValue, bool isRelative = false) : base(target, propertyName, isRelative) => _endValue = endValue;

        public void prepareForUse()
        {
            _startValue = (Vector3)_property.GetValue(_target);
            _targetValue = _isRelative ? _startValue + _endValue : _endValue;
        }

        public void tick(float easedTime) => _property.SetValue(_target, Vector3.LerpUnclamped(_startValue, _targetValue, easedTime));
    }
}

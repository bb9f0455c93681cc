// Stand-in for Candlelight's Property Backing Field attribute: marks a serialized field as the backing field of a property (Unity's inspector then edits it through the property); it holds the property's name and the attribute to draw the field with.
using System;
using UnityEngine;

namespace Candlelight
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class PropertyBackingFieldAttribute : PropertyAttribute
    {
        public string propertyName { get; }
        public Type overrideAttributeType { get; }
        public object[] overrideAttributeArgs { get; }

        public PropertyBackingFieldAttribute(string propertyName) => this.propertyName = propertyName;

        public PropertyBackingFieldAttribute(string propertyName, Type overrideAttributeType, params object[] overrideAttributeArgs)
        {
            this.propertyName = propertyName;
            this.overrideAttributeType = overrideAttributeType;
            this.overrideAttributeArgs = overrideAttributeArgs;
        }

        // Older form that also names the class declaring the property.
        public PropertyBackingFieldAttribute(Type providerType, string propertyName, Type overrideAttributeType, params object[] overrideAttributeArgs)
            : this(propertyName, overrideAttributeType, overrideAttributeArgs) { }
    }
}

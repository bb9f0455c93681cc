/*
 * Records, once per process in the static constructor, which value type each adaptation parameter
 * expects. For every adaptation class with a nested AdaptationParams enum, each public member
 * carrying the template attribute maps to the attribute's ValueType, for example sound to string.
 * GetExpectedType is then a dictionary lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame
{
    public class AdaptationParamsMapper
    {

        static Dictionary<Enum, Type> knownTemplates;
        static AdaptationParamsMapper()
        {
            knownTemplates = new Dictionary<Enum, Type>();
            var adaptations = (AdaptationType[])Enum.GetValues(typeof(AdaptationType));
            foreach (var item in adaptations)
            {
                // UNDEFINED would throw in GetAdaptationClass, so it is skipped before the try.
                if (item == AdaptationType.UNDEFINED) continue;
                try
                {
                    var klass = item.GetAdaptationClass();
                    var type = klass.GetNestedType("AdaptationParams");
                    // Adaptations without an AdaptationParams enum contribute nothing.
                    if (type == null) continue;

                    knownTemplates.AddRange(type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                                            .Where(fieldInfo => Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                                            .Select(fieldInfo => new { Value = (Enum)fieldInfo.GetValue(null), Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute))} )
                                            .ToDictionary(x => x.Value, x => x.Template.ValueType));
                }
                catch {
                    // Any exception, such as an unmapped type, only logs a warning and skips that
                    // adaptation.
                    Debug.LogWarning("Adaptation type " + item + " not implemented");
                }
            }
        }

        public static Type GetExpectedType(Enum enumKey)
        {
            // Keys are boxed enum members, so members of different AdaptationParams enums stay
            // distinct even with equal numeric values.
            if (knownTemplates.ContainsKey(enumKey))
            {
                return knownTemplates[enumKey];
            }
            // An unregistered key throws, for example a member without the template attribute.
            throw new Exception(enumKey.ToString() + " not mapped - does the adaptation class have AdaptationParams enum with the Types specified with a template attribute?");
        }
    }
}

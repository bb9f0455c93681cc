/*
 * Builds a map, once in the static constructor, from enum parameter keys to the value type
 * declared by each key's TemplateAttribute, and answers lookups from it. Keys come from the enum
 * fields of BaseTrialGame.BaseModuleParams and from the nested ModuleParams type of each
 * IngameModule except Generic, found through IngameModuleFinder. GetExpectedType throws for any
 * key missing from the map.
 */
namespace QuateVia.ingame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using UnityEngine;

    /// <summary>
    /// Given BaseModuleParams field name returns expected type for that
    /// field. E.g. time length ModuleParams field requires an Int type
    /// parameter.
    /// </summary>
    public class ModuleParamsMapper
    {
        private static Dictionary<Enum, Type> knownTemplates = new Dictionary<Enum, Type>();

        static ModuleParamsMapper()
        {
            // Only public static fields carrying TemplateAttribute are read, and GetValue(null)
            // returns each enum member boxed as Enum. ToDictionary throws if two fields have the
            // same value, and because this first pass is outside any try, such a failure makes the
            // type initializer fail.
            knownTemplates.AddRange(
                typeof(BaseTrialGame.BaseModuleParams)
                .GetFields(
                    BindingFlags.Static | 
                    BindingFlags.Public)
                .Where(fieldInfo => 
                    Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                .Select(fieldInfo => 
                    new {
                        Value = (Enum)fieldInfo.GetValue(null),
                        Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute))
                    }).ToDictionary(x => x.Value, x => x.Template.ValueType));

            var gameModules = (IngameModule[])Enum.GetValues(typeof(IngameModule));
            foreach (var gameModule in gameModules)
            {
                // Generic is never passed to IngameModuleFinder.
                if (gameModule == IngameModule.Generic)
                {
                    continue;
                }

                try
                {
                    var gameModuleType = IngameModuleFinder.GetGameModuleType(gameModule);
                    var moduleParams = gameModuleType.GetNestedType("ModuleParams");
                    if (moduleParams == null)
                    {
                        // A module without a nested ModuleParams type simply contributes no keys.
                        continue;
                    }

                    knownTemplates.AddRange(
                        moduleParams
                        .GetFields(
                            BindingFlags.Static |
                            BindingFlags.Public)
                            .Where(fieldInfo =>
                                Attribute.IsDefined(fieldInfo, typeof(TemplateAttribute)))
                            .Select(fieldInfo =>
                                new
                                {
                                    Value = (Enum)fieldInfo.GetValue(null),
                                    Template = (TemplateAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(TemplateAttribute))
                                }).ToDictionary(x => x.Value, x => x.Template.ValueType));
                }
                catch
                {
                    // Any exception for one module, such as a failed type lookup or a duplicate
                    // key within its ModuleParams, is logged and the loop moves on, leaving that
                    // module's keys unmapped.
                    Debug.LogError(gameModule + " not implemented");
                }
            }
        }

        public static Type GetExpectedType(Enum enumKey)
        {
            // Boxed enum keys compare by type and value, so equal numbers from different enum
            // types count as different keys.
            if (knownTemplates.ContainsKey(enumKey))
            {
                return knownTemplates[enumKey];
            }
            else
            {
                // Conventions used here are used so that widget layout could be fully data driven
                throw new Exception(enumKey.ToString() + " not mapped - does the module class have ModuleParams enum with the Types specified with a template attribute?");
            }
        }
    }
}

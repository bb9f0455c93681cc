using System;

namespace QuateVia
{
    /// <summary>
    /// Declares the value type of a level parameter (an AdaptationParams / ModuleParams enum field).
    /// Read by reflection in ModuleParamsMapper and AdaptationParamsMapper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TemplateAttribute : Attribute
    {
        /// <summary>
        /// valueType is the type the parameter's value is declared to have.
        /// </summary>
        public TemplateAttribute(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; private set; }
    }
}

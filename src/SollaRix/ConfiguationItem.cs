using System;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// One editable setting as ConfigurationsData lists it for an editor: its category, name,
    /// description, current value, default value and value type.
    /// </summary>
    [ComVisible(false)]
    public class ConfiguationItem
    {
        public ConfiguationItem(string category, string name, string description, object currentValue, object defaultValue, Type valueType)
        {
            Category = category;
            Name = name;
            Description = description;
            CurrentValue = currentValue;
            DefaultValue = defaultValue;
            ValueType = valueType;
        }

        public string Category { get; }

        public string Name { get; }

        public string Description { get; }

        public object CurrentValue { get; }

        public object DefaultValue { get; }

        public Type ValueType { get; }
    }
}

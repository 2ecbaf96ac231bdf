// Stand-in for the maker's TigerApp.Utility library (not available): an enum value's description and an
// object's properties by name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TigerApp.Utility.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The [Description] text of an enum value, else its name.
        /// </summary>
        public static string Description(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }

        /// <summary>
        /// The object's public properties by name.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this object obj)
        {
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(obj));
        }
    }
}

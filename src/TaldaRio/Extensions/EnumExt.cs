using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Enum names and conversions.
    /// </summary>
    public static class EnumExt
    {
        /// <summary>
        /// The value's name, qualified by its type ("Type.Value") and then its namespace if asked.
        /// </summary>
        public static string Name(this Enum value, bool qualified, bool withNamespace = true)
        {
            return qualified ? TypeName(value.GetType(), withNamespace) + "." + value : value.ToString();
        }

        /// <summary>
        /// The names of the enum's values, qualified as Name does.
        /// </summary>
        public static string[] EnumNames(this Type enumType, bool qualified, bool withNamespace)
        {
            return Enum.GetValues(enumType).Cast<Enum>().Select(v => v.Name(qualified, withNamespace)).ToArray();
        }

        private static string TypeName(Type type, bool withNamespace)
        {
            return (withNamespace ? type.FullName : type.Name).Replace('+', '.');
        }

        public static T ToEnum<T>(this int value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// The value named so (case ignored), or defaultValue.
        /// </summary>
        public static T ToEnum<T>(this string name, T defaultValue = default(T))
        {
            var match = Enum.GetNames(typeof(T)).FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            return match == null ? defaultValue : (T)Enum.Parse(typeof(T), match);
        }

        public static List<T> ToEnumList<T>(this IEnumerable<int> values)
        {
            return values.Select(v => v.ToEnum<T>()).ToList();
        }
    }
}

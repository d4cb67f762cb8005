/*
 * Loads one instance of each settings type T the first time it is asked for and keeps it in a
 * static field. GetInstance parses the JSON text into Hashtables and ArrayLists and hands them to
 * Read. Read then builds the object graph by reflection, recursing on each field's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using XUPorterJSON;

namespace TaldaRio
{
    /// <summary>
    /// A settings asset: Resources/Settings/[type name], a JSON object whose keys are the public field names.
    /// Loaded once, on first use.
    /// </summary>
    public abstract class BaseSettings<T> where T : BaseSettings<T>, new()
    {
        private const string SETTINGS_FOLDER = "Settings/";

        private static T instance;

        public static T GetInstance()
        {
            if (instance == null)
            {
                var file = Resources.Load<TextAsset>(SETTINGS_FOLDER + typeof(T).Name);
                // A missing file logs an error and builds the settings from an empty Hashtable, so
                // the instance keeps its field defaults instead of being null and the file is not
                // looked for again.
                if (file == null)
                    PSLog.E(CommonLogCategories.Core)(PSLog.Format("Missing settings {0}", SETTINGS_FOLDER + typeof(T).Name));
                instance = (T)Read(typeof(T), file == null ? new Hashtable() : file.text.hashtableFromJson());
            }
            return instance;
        }

        /// <summary>
        /// Read handles enums, strings, primitives, List&lt;&gt; and objects with public fields; a
        /// null value returns null.
        /// </summary>
        private static object Read(Type type, object value)
        {
            if (value == null)
                return null;
            // Enum names are matched case-insensitively, so "easy" parses to a member named Easy.
            if (type.IsEnum)
                return Enum.Parse(type, Convert.ToString(value), true);
            // The invariant culture makes "2.5" parse the same way on every device locale.
            if (type == typeof(string) || type.IsPrimitive)
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                // The JSON value must be an array, because the cast to ArrayList throws on
                // anything else.
                foreach (var element in (ArrayList)value)
                    list.Add(Read(type.GetGenericArguments()[0], element));
                return list;
            }

            var hash = (Hashtable)value;
            var result = Activator.CreateInstance(type);
            // Only public instance fields whose names appear as keys are set. Other fields keep
            // their constructor defaults, and extra JSON keys are ignored.
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (hash.ContainsKey(field.Name))
                    field.SetValue(result, Read(field.FieldType, hash[field.Name]));
            }
            return result;
        }
    }
}

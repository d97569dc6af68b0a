/*
 * Reflects once over a type's public instance fields, skipping any marked NonSerialized. For each
 * field it keeps the name, FieldInfo, TypeConverter and optional custom serialiser in four
 * parallel lists that share one index. WriteFieldNames and WriteFields emit one header cell and
 * one value cell per field in that shared order. ReadField maps a column name back to its index
 * and sets that one field from text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace ProgrammeExport
{
    public class ObjectFieldInspector
    {
        /// <summary>
        /// Index i names the same field in all four lists, because the constructor fills them
        /// together.
        /// </summary>
        public readonly List<string> FieldNames = new List<string>();
        public readonly List<FieldInfo> Fields = new List<FieldInfo>();
        public readonly List<TypeConverter> Converters = new List<TypeConverter>();
        public readonly List<CustomSerialiserAttribute> CustomSerialisers = new List<CustomSerialiserAttribute>();
        public ObjectFieldInspector(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                if (field.GetCustomAttribute<NonSerializedAttribute>() != null) continue;

                FieldNames.Add(field.Name);
                Fields.Add(field);
                Converters.Add(TypeDescriptor.GetConverter(field.FieldType));
                // Null when the field has no serialiser attribute, which sends both the read and
                // the write path to the TypeConverter.
                CustomSerialisers.Add(field.GetCustomAttribute<CustomSerialiserAttribute>());
            }
        }
        public void WriteFieldNames(IExportWriter writer)
        {
            var count = FieldNames.Count;
            for (int i = 0; i < count; i++)
            {
                writer.Write(FieldNames[i]);
            }
        }
        public void WriteFields(object instance, IExportWriter writer)
        {
            var count = FieldNames.Count;
            for (int i = 0; i < count; i++)
            {
                var field = Fields[i];
                var serialiser = CustomSerialisers[i];
                var valueObject = field.GetValue(instance);
                var valueString = serialiser == null
                    ? Converters[i].ConvertToString(valueObject)
                    : serialiser.ToString(valueObject, field);
                writer.Write(valueString);
            }
        }
        /// <summary>
        /// Returns true whenever key names a field, even if the value is empty or fails to convert.
        /// False tells the caller the column is not a field.
        /// </summary>
        public bool ReadField(string key, string valueString, object instance)
        {
            if (string.IsNullOrEmpty(key)) return false;

            var index = FieldNames.IndexOf(key);
            if (index == -1) return false;

            // An empty or null cell leaves the field at its current value.
            if (!string.IsNullOrEmpty(valueString))
            {
                try
                {
                    var field = Fields[index];
                    var serialiser = CustomSerialisers[index];

                    // Strips backslashes and double quotes from both ends, so the text 42 wrapped
                    // in quotes becomes 42 before conversion.
                    valueString = valueString.Trim(new[] { '\\', '\"' });

                    var valueObject = serialiser == null
                        ? Converters[index].ConvertFromString(valueString)
                        : serialiser.FromString(valueString, field);

                    field.SetValue(instance, valueObject);
                }
                catch (Exception) { }
            }

            return true;
        }
    }
}

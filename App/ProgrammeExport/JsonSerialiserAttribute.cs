/*
 * A field-level serialiser: fields marked with it are written as JSON text and read back as the
 * field's declared type through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace ProgrammeExport
{
    public class JsonSerialiserAttribute : CustomSerialiserAttribute
    {
        public override string ToString(object value, FieldInfo a)
        {
            return JsonConvert.SerializeObject(value);
        }
        public override object FromString(string valueString, FieldInfo field)
        {
            return JsonConvert.DeserializeObject(valueString, field.FieldType);
        }
    }
}

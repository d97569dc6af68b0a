using System;
using Newtonsoft.Json;

/// <summary>
/// A DateTime held by reference, so a date can be left unset (null) and shared. It reads and
/// writes in JSON as a plain date.
/// </summary>
[JsonConverter(typeof(Converter))]
public class WrappedDateTime
{
    public DateTime Value { get; }

    public WrappedDateTime(DateTime value)
    {
        Value = value;
    }

    public static implicit operator WrappedDateTime(DateTime value) => new WrappedDateTime(value);

    public static implicit operator WrappedDateTime(DateTime? value) => value.HasValue ? new WrappedDateTime(value.Value) : null;

    /// <summary>
    /// An unset date reads as default(DateTime).
    /// </summary>
    public static implicit operator DateTime(WrappedDateTime wrapped) => wrapped?.Value ?? default;

    public string ToString(string format) => Value.ToString(format);

    public override string ToString() => Value.ToString();

    private class Converter : JsonConverter<WrappedDateTime>
    {
        public override void WriteJson(JsonWriter writer, WrappedDateTime value, JsonSerializer serializer)
        {
            if (value == null) writer.WriteNull();
            else serializer.Serialize(writer, value.Value);
        }

        public override WrappedDateTime ReadJson(JsonReader reader, Type objectType, WrappedDateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<DateTime?>(reader);
        }
    }
}

using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SensGrid
{
    /// <summary>
    /// Reading settings for the service's JSON: raw rows keep their date strings, typed dates are
    /// read as UTC when they carry no zone.
    /// </summary>
    public static class Converter
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal } },
        };
    }
}

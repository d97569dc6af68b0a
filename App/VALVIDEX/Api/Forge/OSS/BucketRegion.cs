/*
 * Bucket region values that Json.NET reads and writes as their member names, such as APAC.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALVIDEX.Api.Forge.OSS
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BucketRegion { APAC, US, EMEA, AUS }
}

/*
 * Bucket policy values that Json.NET reads and writes as their lowercase member names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALVIDEX.Api.Forge.OSS
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BucketPolicy { transient, temporary, persistent }
}

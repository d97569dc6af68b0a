/*
 * Storage action names that Json.NET reads and writes as their lowercase member names, such as
 * createbucket.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALVIDEX.Api.Forge.OSS
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TwoLeggedAction { createbucket, bucketobjects, signeddownload, signeddownloadbatch, signedupload, signeduploadcomplete }
}

/*
 * Requests signed download URLs for several objects of one bucket in a single signeddownloadbatch
 * post. ResultSet maps each returned key to a status and url.
 */
using System.Collections.Generic;

namespace VALVIDEX.Api.Forge.OSS
{
    public class SignedDownloadBatch : TwoLeggedForgeApiRequest<SignedDownloadBatch.ResultSet>
    {
        public SignedDownloadBatch(string bucketKey, List<string> objectKeys)
        {
            Body = new RequestBody()
            {
                action = TwoLeggedAction.signeddownloadbatch,
                bucketKey = bucketKey,
                objectKeys = objectKeys
            };
        }

        public class Result
        {
            public const string Complete = "complete";
            
            public string status;
            public string url;

            /// <summary>
            /// Uses an exact, case-sensitive match with "complete"; any other status, including
            /// null, reads as not complete.
            /// </summary>
            public bool IsComplete
            {
                get { return status == Complete;  }
            }
        }

        public class ResultSet
        {
            public Dictionary<string, Result> results;
        }
    }
}

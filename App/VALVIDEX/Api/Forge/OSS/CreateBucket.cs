/*
 * Posts a createbucket request carrying the key, policy and region to the two-legged API, and
 * reads the reply into Result, whose properties mirror the reply's JSON fields.
 */
namespace VALVIDEX.Api.Forge.OSS
{
    public class CreateBucket : TwoLeggedForgeApiRequest<CreateBucket.Result>
    {
        public CreateBucket(string bucketKey, BucketPolicy policyKey, BucketRegion bucketRegion)
        {
            Body = new RequestBody()
            {
                action = TwoLeggedAction.createbucket,
                bucketKey = bucketKey,
                policyKey = policyKey,
                bucketRegion = bucketRegion
            };
        }

        public class Result
        {
            public string bucketKey { get; set; }
            public string bucketOwner { get; set; }
            /// <summary>
            /// createdDate keeps the raw number from the reply, and permissions lists each access
            /// entry with its AuthId.
            /// </summary>
            public long createdDate { get; set; }
            public BucketPermission[] permissions { get; set; }
            public string policyKey { get; set; }
        }

        public class BucketPermission
        {
            public string access { get; set; }
            public string AuthId { get; set; }
        }


    }
}

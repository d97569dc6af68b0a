/*
 * Lists every object in a bucket by posting a bucketobjects request to the two-legged API and
 * following its pagination. Each page's items are appended to AllItems. When the reply carries a
 * next link with startAt, the same body is posted again to Url with that startAt; when it carries
 * none, the accumulated list goes to the stored callback.
 */
using System;
using System.Collections.Generic;

namespace VALVIDEX.Api.Forge.OSS
{
    public class BucketObjects : TwoLeggedForgeApiRequest<List<BucketObject>>
    {
        private Action<List<BucketObject>> _onComplete;
        /// <summary>
        /// Never cleared, so one instance serves a single listing; a second MakeRequest would
        /// append to the first result.
        /// </summary>
        private readonly List<BucketObject> AllItems = new List<BucketObject>();

        public BucketObjects(string bucketKey)
        {
            Body = new RequestBody()
            {
                action = TwoLeggedAction.bucketobjects,
                bucketKey = bucketKey
            };
        }
        
        public override void MakeRequest(Action<List<BucketObject>> onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty)
        {
            _onComplete = onComplete;
            MakeRequest(Url);
        }

        private void MakeRequest(string url)
        {
            // No per-call error or empty callbacks are passed. A failure on any page therefore
            // reaches only TwoLeggedForgeApi's OnError and OnEmptyResponse events, and _onComplete
            // is not called.
            TwoLeggedForgeApi.Instance.Post<Result>(url, Body, HandleResult);
        }

        private void HandleResult(Result result)
        {
            AllItems.AddRange(result.items);
            
            if (string.IsNullOrEmpty(result.next))
            {
                _onComplete(AllItems);
                return;
            }

            string startAt = System.Web.HttpUtility.ParseQueryString(new Uri(result.next).Query).Get("startAt");
            if (string.IsNullOrEmpty(startAt))
            {
                _onComplete(AllItems);
                return;
            }

            MakeRequest(Url + $"&startAt={Uri.EscapeDataString(startAt)}");
        }

        public class Result
        {
            public List<BucketObject> items;
            public string next;
        }
    }
}

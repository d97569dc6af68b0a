/*
 * Collects signed-URL requests per bucket and sends them in batches from an update action
 * registered with the coroutine runner. Callers queue a bucket and object with a callback. At most
 * once per 0.6 seconds of unscaled time, one bucket with pending work has its lists swapped out
 * and sent as a single SignedDownloadBatch. Results are matched back to callbacks by index, each
 * getting a URL or null. A Retry-After error puts the batch back in the queue and delays the next
 * send, and Dispose unregisters the update and drops pending requests without calling them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALVIDEX.Api.Forge.OSS
{
    public class SignedDownloadBatcher : IDisposable
    {
        public readonly ICoroutineRunner Coroutines;

        const float UpdateIntervalSeconds = 0.6f;

        /// <summary>
        /// Accumulates unscaled seconds; it goes negative after a Retry-After, pushing the next
        /// send further out.
        /// </summary>
        float SecondsSinceLastUpdate;

        /// <summary>
        /// The two dictionaries hold parallel lists: index i of a bucket's keys belongs to index i
        /// of its callbacks.
        /// </summary>
        readonly Dictionary<string, List<string>> BucketToObjectKeys = new Dictionary<string, List<string>>();
        readonly Dictionary<string, List<Action<string>>> BucketToResultActions = new Dictionary<string, List<Action<string>>>();

        public SignedDownloadBatcher(ICoroutineRunner coroutines)
        {
            Coroutines = coroutines;

            Coroutines.AddUpdateAction(Update);
        }

        public void Dispose()
        {
            Coroutines.RemoveUpdateAction(Update);

            BucketToObjectKeys.Clear();
            BucketToResultActions.Clear();
        }

        public void QueueBucketObject(string bucketKey, string objectKey, Action<string> onResult)
        {
            // Invalid input is ignored, and its callback is never invoked.
            if (string.IsNullOrEmpty(bucketKey) || string.IsNullOrEmpty(objectKey) || onResult == null)
            {
                return;
            }

            if (!BucketToObjectKeys.TryGetValue(bucketKey, out List<string> objectKeys))
            {
                objectKeys = new List<string>();
                BucketToObjectKeys[bucketKey] = objectKeys;
            }

            if (!BucketToResultActions.TryGetValue(bucketKey, out List<Action<string>> resultActions))
            {
                resultActions = new List<Action<string>>();
                BucketToResultActions[bucketKey] = resultActions;
            }

            // Both lists grow together so their indices stay paired; a repeated object key is
            // queued twice.
            objectKeys.Add(objectKey);
            resultActions.Add(onResult);
        }

        void Update()
        {
            SecondsSinceLastUpdate += Time.unscaledDeltaTime;

            if (SecondsSinceLastUpdate < UpdateIntervalSeconds)
            {
                return;
            }

            SecondsSinceLastUpdate = 0f;

            // Sends at most one bucket per interval; three busy buckets take about 1.8 seconds to
            // all go out.
            foreach (string bucketKey in BucketToObjectKeys.Keys)
            {
                if (BucketToObjectKeys.TryGetValue(bucketKey, out List<string> objectKeys) &&
                    BucketToResultActions.TryGetValue(bucketKey, out List<Action<string>> resultActions) &&
                    objectKeys.IsNullOrEmpty() == false &&
                    resultActions.IsNullOrEmpty() == false &&
                    objectKeys.Count == resultActions.Count)
                {
                    // Fresh lists are installed before sending, so requests queued meanwhile form
                    // the next batch while ProcessBucket owns the sent lists.
                    BucketToObjectKeys[bucketKey] = new List<string>();
                    BucketToResultActions[bucketKey] = new List<Action<string>>();
                    ProcessBucket(bucketKey, objectKeys, resultActions);

                    return;
                }
            }
        }

        void ProcessBucket(string bucketKey, List<string> objectKeys, List<Action<string>> resultActions)
        {
            SignedDownloadBatch batch = new SignedDownloadBatch(bucketKey, objectKeys);

            batch.MakeRequest(resultSet =>
            {
                // An empty or missing result set gives null to every callback for this batch.
                if (resultSet == null || resultSet.results.IsNullOrEmpty())
                {
                    foreach (Action<string> action in resultActions)
                    {
                        action(null);
                    }
                    return;
                }

                Dictionary<string, SignedDownloadBatch.Result> results = resultSet.results;
                
                // Results are looked up by object key; a missing or incomplete result gives null
                // to that caller.
                for (int i = 0; i < objectKeys.Count; i++)
                {
                    string objectKey = objectKeys[i];
                    SignedDownloadBatch.Result result;
                    
                    if (!results.TryGetValue(objectKey, out result) || !result.IsComplete)
                    {
                        resultActions[i](null);
                    }
                    else
                    {
                        resultActions[i](result.url);
                    }
                }

            }, error =>
            {
                if (!error.ResponseHeaders.IsNullOrEmpty() &&
                    error.ResponseHeaders.TryGetValue("Retry-After", out string retryAfter) &&
                    int.TryParse(retryAfter, out int retryAfterSeconds))
                {
                    Debug.LogWarning($"{nameof(SignedDownloadBatcher)}: Retrying after {retryAfterSeconds} seconds due to error: {error.Error}");

                    // Example: Retry-After 5 with the counter at 0 sets it to -5, so the next send
                    // waits about 5.6 seconds.
                    SecondsSinceLastUpdate -= retryAfterSeconds;

                    // Requests queued since the send are appended after the failed ones, keeping
                    // keys and callbacks paired, and the combined lists become the bucket's queue
                    // again.
                    if (BucketToObjectKeys.TryGetValue(bucketKey, out List<string> queuedKeys) &&
                        BucketToResultActions.TryGetValue(bucketKey, out List<Action<string>> queuedActions))
                    {
                        objectKeys.AddRange(queuedKeys);
                        resultActions.AddRange(queuedActions);
                    }

                    BucketToObjectKeys[bucketKey] = objectKeys;
                    BucketToResultActions[bucketKey] = resultActions;
                }
                else
                {
                    // An error without a parseable Retry-After fails every request in the batch
                    // with null.
                    foreach (Action<string> action in resultActions)
                    {
                        action(null);
                    }
                }
            }, empty =>
            {
                foreach (Action<string> action in resultActions)
                {
                    action(null);
                }
            }
            );
        }
    }
}

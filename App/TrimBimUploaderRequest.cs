/*
 * Holds the data for one upload request: the model name, URN and token, plus a bucket key that
 * defaults to the CurrentBucketKey constant.
 */
using UnityEngine;
using UnityEngine.Networking;

using Microsoft.AspNetCore.SignalR.Client;

using TrimBimAttributeViewer;

using Newtonsoft.Json;
using UnityEngine.Events;
using System.Net.Http;
using System.Net.Http.Headers;
using Brimeto.Technology.TrimBim;

internal class TrimBimUploaderRequest {
	public const string CurrentBucketKey = "vb_brimeto";
	public string ModelName;
	public string TrimBimUrn;
	public string TrimBimToken;
	public string BucketKey = CurrentBucketKey;
}

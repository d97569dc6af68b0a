/*
 * Response shape for a signed URL, with its expirations, size and hash. URL returns the first
 * entry of urls and falls back to the single url field when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALVIDEX.Api.Forge.OSS
{
	public class SignedUrl
	{
		public string status { get; set; }

		public string uploadKey { get; set; }

		public DateTime uploadExpiration { get; set; }

		public DateTime urlExpiration { get; set; }

		public int size { get; set; }

		public string sha1 { get; set; }

		public string url { get; set; }

		public List<string> urls { get; set; }

		[JsonIgnore]
		public string URL
		{
			get
			{
				if (!urls.IsNullOrEmpty())
				{
					return urls[0];
				}
				return url;
			}
		}
	}
}

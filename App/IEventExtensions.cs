/*
 * Helpers for event keys made of '/'-separated segments. They join segments, split a key lazily,
 * replace its project segment, and format an event for debug logs.
 */
using System;
using System.Text;

public static class IEventExtensions
{
	public const char SplitChar = '/';
	public const string SplitString = "/";

	public static string Join(params string[] values)
	{
		return String.Join(SplitChar, values);
	}

	/// <summary>
	/// Each value is turned into text with ToString; a null value becomes an empty segment.
	/// </summary>
	public static string Join(params object[] values)
	{
		return String.Join(SplitChar, values);
	}

	public static StringSpliterator SpliterateKey(this IEvent @event)
	{
		return new StringSpliterator(@event.Key, SplitString);
	}

	/// <summary>
	/// Rewrites both the envelope's ProjectId and the key's first segment. With "p2",
	/// "p1/object/abc/transform" becomes "p2/object/abc/transform".
	/// </summary>
	public static bool TrySetProjectId(this IEvent @event, string projectId)
	{
		if (String.IsNullOrEmpty(@event.Key))
			return false;

		string[] keyArray = @event.Key.Split(new[] { IEventExtensions.SplitChar });
		if (keyArray.Length < 1)
			return false;

		@event.ProjectId = projectId;
		keyArray[0] = projectId;
		@event.Key = String.Join(SplitString, keyArray);
		return true;
	}

	/// <summary>
	/// Only the first 200 characters of the JSON are included.
	/// </summary>
	public static string GetDevLogFormattedString(this IEvent @event, string label)
	{
		var json = @event.DataJson;
		return new StringBuilder()
			.Append(label)
			.Append(": ")
			.Append(@event)
			.Append(" - ")
			.Append(@event.Key)
			.AppendLine()
			.Append("IsLocal: ")
			.Append(@event.IsLocal)
			.AppendLine()
			.Append("Id: ")
			.Append(@event.Id)
			.AppendLine()
			.Append("Timestamp: ")
			.Append(@event.Timestamp)
			.AppendLine()
			.Append("User: ")
			.Append(@event.User)
			.AppendLine()
			.Append("Data: ")
			.Append(json, 0, Math.Min(json.Length, 200))
			.AppendLine()
			.ToString();
	}
}

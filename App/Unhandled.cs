using System;

/// <summary>
/// For a value that a switch or check does not handle, such as a new enum member.
/// </summary>
public static class Unhandled
{
	public static string GetUnhandledMessage(this object value) =>
		$"Unhandled {(value == null ? "null" : value.GetType().Name)} value: {value ?? "null"}";

	public static Exception GetUnhandledException(this object value) => new NotSupportedException(GetUnhandledMessage(value));
}

using UnityEngine;

/// <summary>
/// A named logger whose lines read "[Name] message" or "[Name] subject: message". Loggers made
/// disabled log only through LogFormat; IfEnabled is null while disabled, for `?.` calls.
/// </summary>
public class FormattedLogger
{
	public readonly string Name;
	public bool IsEnabled { get; set; }

	public FormattedLogger IfEnabled => IsEnabled ? this : null;

	FormattedLogger(string name, bool enabled)
	{
		Name = name;
		IsEnabled = enabled;
	}

	public static FormattedLogger NamedWithOneParameter(string name, bool enabled = true) => new FormattedLogger(name, enabled);

	public static FormattedLogger NamedWithTwoParameters(string name, bool enabled = true) => new FormattedLogger(name, enabled);

	public void LogFormat(string message) => Debug.Log($"[{Name}] {message}");

	public void LogFormat(object subject, string message) => Debug.Log($"[{Name}] {subject}: {message}");
}

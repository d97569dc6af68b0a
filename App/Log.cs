/*
 * Sends each message, warning, error, exception or assertion to every logger in a private static
 * list, and falls back to the console only while that list is empty, so adding one logger silences
 * the console from then on.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Engine-free logging: every message goes to the added loggers, or to the console while none is
/// added.
/// </summary>
public static class Log
{
	private static readonly List<ILorsaniaLogger> Loggers = new List<ILorsaniaLogger>();

	/// <summary>
	/// Duplicates aren't checked, so a logger added twice receives each message twice.
	/// </summary>
	public static void AddLogger(ILorsaniaLogger logger)
	{
		Loggers.Add(logger);
	}

	public static void Message(object message)
	{
		if (Loggers.Count == 0) Console.WriteLine(message);
		foreach (var logger in Loggers) logger.Message(message);
	}

	public static void Warning(object message)
	{
		if (Loggers.Count == 0) Console.WriteLine($"Warning: {message}");
		foreach (var logger in Loggers) logger.Warning(message);
	}

	public static void Error(object message)
	{
		if (Loggers.Count == 0) Console.Error.WriteLine($"Error: {message}");
		foreach (var logger in Loggers) logger.Error(message);
	}

	public static void Exception(Exception exception)
	{
		if (Loggers.Count == 0) Console.Error.WriteLine(exception);
		foreach (var logger in Loggers) logger.Exception(exception);
	}

	public static void Assert(bool condition, string message)
	{
		// The console prints only failing assertions, but every logger gets each call with its
		// condition.
		if (Loggers.Count == 0 && !condition) Console.Error.WriteLine($"Assertion failed: {message}");
		foreach (var logger in Loggers) logger.Assert(condition, message);
	}
}

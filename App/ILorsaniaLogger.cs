using System;

/// <summary>
/// A sink for Log.
/// </summary>
public interface ILorsaniaLogger
{
	void Message(object message);
	void Warning(object message);
	void Error(object message);
	void Exception(Exception exception);
	void Assert(bool condition, string message);
}

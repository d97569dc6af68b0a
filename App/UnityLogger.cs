/*
 * Forwards the program's logging calls to Unity's console and registers itself with Log
 * automatically at Unity startup; Assert does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;

public class UnityLogger : ILorsaniaLogger
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void Initialize()
	{
		Log.AddLogger(new UnityLogger());
	}

	public void Message(object message)
	{
		Debug.Log(message);
	}

	public void Warning(object message)
	{
		Debug.LogWarning(message);
	}

	public void Error(object message)
	{
		Debug.LogError(message);
	}

	public void Exception(Exception exception)
	{
		Debug.LogException(exception);
	}

	public void Assert(bool condition, string message)
	{
	}
}

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The enumerator is its own enumerable, so foreach consumes it. A second pass resumes where the
/// first stopped unless Reset is called.
/// </summary>
public class StringSpliterator : IEnumerator<string>, IEnumerable<string>
{
	private readonly string _input;
	private readonly string[] _separators;

	private int _lastFindEnd;
	private int _currentStart;
	private int _currentEnd;
	private int MarginRequired = 1;

	private bool _shouldStopIterating;
	
	/// <summary>
	/// linear-time substring splitter.  This should be faster than string.Split, which calls
	/// IndexOfAny repeatedly to find separators, leading (I suspect) to some quadratic behavior.
	/// </summary>
	public StringSpliterator(string input, params string[] separators)
	{
		if (separators == null || separators.Length < 1)
			throw new ArgumentException("Can't split without any separators");

		_input = input;
		_separators = separators;
		Reset();
	}

	public void Reset()
	{
		_lastFindEnd = 0;
		_currentStart = 0;
		_currentEnd = -1;
		_shouldStopIterating = false;
	}

	public bool MoveNext()
	{
		// Once the last segment has been returned, every later call returns false until Reset.
		if (_shouldStopIterating)
			return false;

		do
		{
			// A segment starts where the last separator found ended (0 at first).
			_currentStart = _lastFindEnd;
			_currentEnd = _input.IndexOfSeparatorAnyBetween(_separators, ref _lastFindEnd);
			// A negative find end means no separator is left; the remainder counts only if it is
			// non-empty.
			if (_lastFindEnd >= 0)
				continue;

			_shouldStopIterating = true;
			return _currentStart < _input.Length;
		}
		while (_currentStart >= _currentEnd);
		// ignore empty lines (call MoveNext again if we have emptyish entry)
		return true;
	}

	public string Current
	// return substring
	{
		get
		{
			return _input.Substring(_currentStart, _currentEnd - _currentStart);
		}
	}

	/// <summary>
	/// value is null when no segment is left.
	/// </summary>
	public bool TryGetNext(out string value)
	{
		if (!MoveNext())
		{
			value = null;
			return false;
		}

		value = Current;
		return true;
	}

	/// <summary>
	/// The whole text being split.
	/// </summary>
	public string Source => _input;

	public static explicit operator string(StringSpliterator spliterator) => spliterator.Current;
	public static bool operator ==(StringSpliterator spliterator, string text) => spliterator?.Current == text;
	public static bool operator !=(StringSpliterator spliterator, string text) => !(spliterator == text);

	object IEnumerator.Current => Current;
	IEnumerator<string> IEnumerable<string>.GetEnumerator() => this;
	IEnumerator IEnumerable.GetEnumerator() => this;
	void IDisposable.Dispose() { }
}

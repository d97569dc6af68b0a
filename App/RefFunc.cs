/// <summary>
/// A handler that may change the value it is given, e.g. to clamp a value before it is set or to
/// vote a change blocked.
/// </summary>
public delegate void RefFunc<T>(ref T value);

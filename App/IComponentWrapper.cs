/// <summary>
/// A generic wrapper that exposes its wrapped target of type T.
/// </summary>
public interface IComponentWrapper<T> {
	T Target { get; }
}

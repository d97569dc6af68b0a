/// <summary>
/// Stands for another object, e.g. a resource instance for its assignment or resource.
/// </summary>
public interface IProxy<T>
{
    T Proxy { get; }
}

/*
 * Contract for injecting into an object and resolving a service by type, with a generic form that
 * casts the untyped result.
 */
using System;


public interface IInjector
{
    void Inject(object injectable);

    object TryResolve(Type type);

    public T TryResolve<T>() where T : class
    {
        return (T)this.TryResolve(typeof(T));
    }
}

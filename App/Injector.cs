/*
 * Holds the single global IInjector in a static Instance and offers static helpers that forward to
 * it. Constructing any subclass claims Instance and throws if one is already set, so the old one
 * must be disposed first. Dispose clears Instance only when called on the current instance.
 */
using System;


public abstract class Injector : IInjector, IDisposable
{
    public static IInjector Instance { get; private set; } = null;

    protected Injector()
    {
        if (Instance != null)
        {
            throw new InvalidOperationException("The previous Injector.Instance.Dispose must be called before a new one can be assigned." +
                                                $"\n- Old Instance: {Instance}" +
                                                $"\n- New Instance: {this}");
        }

        Instance = this;
    }

    /// <summary>
    /// False when no instance exists.
    /// </summary>
    public static bool HasInstance<T>() => Instance is T;


    public static void Inject(object injectable)
    {
        Instance.Inject(injectable);
    }

    void IInjector.Inject(object injectable)
    {
        Inject(injectable);
    }

    public static object TryResolve(Type type)
    {
        // Returns null when no instance exists, instead of throwing.
        return Instance?.TryResolve(type);
    }

    public static T TryResolve<T>() where T : class
    {
        return Instance?.TryResolve<T>();
    }

    object IInjector.TryResolve(Type type)
    {
        throw new NotSupportedException();
    }

    public static object Resolve(Type type)
    {
        // Unlike TryResolve, throws ArgumentException when nothing resolves the type.
        return Instance.TryResolve(type) ?? throw new ArgumentException($"Unable to resolve {type.Name}");
    }

    public static T Resolve<T>() where T : class
    {
        var o = Instance.TryResolve<T>();

        if (o == null) {
            throw new ArgumentException("Unable to resolve " + typeof(T).Name);
        }

        return o;
    }

    public static T Resolve<T>(ref T obj) where T : class
    {
        // Resolves once and stores the result in the caller's field; later calls return the stored
        // object.
        return obj ?? (obj = Resolve<T>());
    }

    public void Dispose()
    {
        if (Instance == this) {
            Instance = null;
        }
    }

}

// Stand-in for the Unity engine: UnityEngine.Pool (ObjectPool<T> and the collection pools), real pooling.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        PooledObject<T> Get(out T v);
        void Release(T element);
        void Clear();
    }
    public struct PooledObject<T> : IDisposable where T : class
    {
        readonly T m_Value; readonly IObjectPool<T> m_Pool;
        internal PooledObject(T value, IObjectPool<T> pool) { m_Value = value; m_Pool = pool; }
        void IDisposable.Dispose() => m_Pool.Release(m_Value);
    }
    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        readonly Stack<T> m_Stack = new Stack<T>();
        readonly Func<T> m_Create; readonly Action<T> m_OnGet, m_OnRelease, m_OnDestroy;
        readonly bool m_CollectionCheck; readonly int m_MaxSize;
        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => m_Stack.Count;
        /// <summary>
        /// defaultCapacity is ignored here, where Unity presizes its store with it. maxSize is not
        /// checked here, where Unity throws an ArgumentException for a maxSize of zero or less.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            m_Create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            m_OnGet = actionOnGet; m_OnRelease = actionOnRelease; m_OnDestroy = actionOnDestroy; m_CollectionCheck = collectionCheck; m_MaxSize = maxSize;
        }
        public T Get()
        {
            T e;
            if (m_Stack.Count == 0) { e = m_Create(); CountAll++; } else e = m_Stack.Pop();
            m_OnGet?.Invoke(e);
            return e;
        }
        public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);
        public void Release(T element)
        {
            // This check runs here whenever collectionCheck is true, where Unity makes it only in
            // the Editor.
            if (m_CollectionCheck && m_Stack.Contains(element)) throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_OnRelease?.Invoke(element);
            if (CountInactive < m_MaxSize) m_Stack.Push(element); else { CountAll--; m_OnDestroy?.Invoke(element); }
        }
        public void Clear() { if (m_OnDestroy != null) foreach (var e in m_Stack) m_OnDestroy(e); m_Stack.Clear(); CountAll = 0; }
        public void Dispose() => Clear();
    }
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        internal static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), null, l => l.Clear());
        public static TCollection Get() => s_Pool.Get();
        public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);
        public static void Release(TCollection toRelease) => s_Pool.Release(toRelease);
    }
    public class ListPool<T> : CollectionPool<List<T>, T> { }
    public class HashSetPool<T> : CollectionPool<HashSet<T>, T> { }
    public class DictionaryPool<TKey, TValue> : CollectionPool<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>> { }
    public class GenericPool<T> where T : class, new()
    {
        static readonly ObjectPool<T> s_Pool = new ObjectPool<T>(() => new T());
        public static T Get() => s_Pool.Get();
        public static PooledObject<T> Get(out T value) => s_Pool.Get(out value);
        public static void Release(T toRelease) => s_Pool.Release(toRelease);
    }
}

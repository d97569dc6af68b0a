// Stand-in for Zenject: IInstantiator, creating objects with their dependencies injected.
using UnityEngine;

namespace Zenject
{
    public interface IInstantiator
    {
        /// <summary>Clones a prefab (a GameObject or a component on one) under the parent and injects the clone.</summary>
        T Instantiate<T>(T original, Transform parent) where T : class;
    }
}

// Stand-in for Zenject: one bind statement's state (contract types, how the object is made, scope).
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal sealed class Binding
    {
        public readonly List<Type> Contracts = new List<Type>();
        public Type ConcreteType;
        /// <summary>Makes the object in the container that holds the binding; null means construct ConcreteType.</summary>
        public Func<DiContainer, object> Factory;
        public bool Single;
        /// <summary>A scene component found in the hierarchy: handed out as it is, injected with the context's queue (as Zenject does).</summary>
        public bool FromHierarchy;
        public bool NonLazy;
        public bool HasInstance;
        public object Instance;
    }
}

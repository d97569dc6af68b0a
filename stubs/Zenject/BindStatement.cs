// Stand-in for Zenject: the fluent bind syntax (To, From*, As*, NonLazy) over one Binding.
using System;
using UnityEngine;

namespace Zenject
{
    public class BindStatement<TContract>
    {
        internal readonly DiContainer Container;
        internal readonly Binding Binding;

        internal BindStatement(DiContainer container, Binding binding)
        {
            Container = container;
            Binding = binding;
        }

        public BindStatement<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Binding.ConcreteType = typeof(TConcrete);
            return new BindStatement<TConcrete>(Container, Binding);
        }

        public BindStatement<TContract> FromInstance(TContract instance)
        {
            Binding.Factory = null;
            Binding.Instance = instance;
            Binding.HasInstance = true;
            Container.QueueForInject(instance);
            return this;
        }

        /// <summary>
        /// Zenject's FromMethod passes an InjectContext to the method. This stub takes a
        /// parameterless Func and ignores the container its factory receives.
        /// </summary>
        public BindStatement<TContract> FromMethod(Func<TContract> method)
        {
            Binding.Factory = _ => method();
            return this;
        }

        public BindStatement<TContract> FromComponentInHierarchy(bool includeInactive = true)
        {
            var type = Binding.ConcreteType;
            Binding.FromHierarchy = true;
            Binding.Factory = c => c.FindComponentInHierarchy(type, includeInactive)
                ?? throw new InvalidOperationException($"No component of type '{type}' in the hierarchy of the context");
            return this;
        }

        public BindStatement<TContract> FromComponentInNewPrefab(UnityEngine.Object prefab)
        {
            var type = Binding.ConcreteType;
            Binding.Factory = c => c.InstantiatePrefabForComponent(type, prefab);
            return this;
        }

        public BindStatement<TContract> AsSingle()
        {
            Binding.Single = true;
            return this;
        }

        public BindStatement<TContract> AsTransient()
        {
            Binding.Single = false;
            return this;
        }

        public BindStatement<TContract> NonLazy()
        {
            Binding.NonLazy = true;
            return this;
        }
    }
}

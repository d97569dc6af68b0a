// Stand-in for Zenject: DiContainer, a small real DI container with parent containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    public class DiContainer : IInstantiator
    {
        readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        readonly List<Binding> _ordered = new List<Binding>();
        readonly List<object> _queuedForInject = new List<object>();
        readonly HashSet<Binding> _building = new HashSet<Binding>();
        readonly List<object> _initialized = new List<object>();
        bool _disposed;

        public DiContainer() { }

        public DiContainer(DiContainer parentContainer)
        {
            ParentContainer = parentContainer;
        }

        public DiContainer ParentContainer { get; }

        /// <summary>The context's GameObjects searched by FromComponentInHierarchy; null searches the loaded scenes.</summary>
        internal Func<IEnumerable<GameObject>> HierarchyRoots;

        /// <summary>Where new prefab instances are put.</summary>
        internal Transform DefaultParent;

        // ---- binding ----

        public BindStatement<TContract> Bind<TContract>() => AddBinding<TContract>(new[] { typeof(TContract) });

        public BindStatement<T> BindInterfacesAndSelfTo<T>() => AddBinding<T>(new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()));

        BindStatement<T> AddBinding<T>(IEnumerable<Type> contracts)
        {
            var binding = new Binding { ConcreteType = typeof(T) };
            foreach (var contract in contracts.Distinct()) {
                binding.Contracts.Add(contract);
                if (!_bindings.TryGetValue(contract, out var list)) {
                    _bindings[contract] = list = new List<Binding>();
                }
                list.Add(binding);
            }
            _ordered.Add(binding);
            return new BindStatement<T>(this, binding);
        }

        internal void QueueForInject(object instance)
        {
            if (instance != null && !(instance is Delegate)) {
                _queuedForInject.Add(instance);
            }
        }

        /// <summary>Injects the queued instances and builds the NonLazy bindings.</summary>
        internal void ResolveRoots()
        {
            // As Zenject does: by contract type, in the order each type was first bound, then by binding; then the queued
            // instances that no root has taken (Produce injects a queued instance when it is first handed out).
            foreach (var binding in _bindings.Values.SelectMany(list => list).Where(b => b.NonLazy).Distinct().ToArray()) {
                Produce(binding);
            }
            var queued = _queuedForInject.ToArray();
            _queuedForInject.Clear();
            foreach (var instance in queued) {
                Inject(instance);
            }
        }

        // ---- resolving ----

        public object Resolve(Type type) => Resolve(type, false, InjectSources.Any);

        public object TryResolve(Type type) => Resolve(type, true, InjectSources.Any);

        object Resolve(Type type, bool optional, InjectSources source)
        {
            if (type == typeof(DiContainer) || type == typeof(IInstantiator)) {
                return this;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>)) {
                return Activator.CreateInstance(type, this);
            }
            var elementType = CollectionElementType(type);
            if (elementType != null) {
                return ResolveAll(type, elementType, source);
            }
            for (var container = this; container != null; container = source == InjectSources.Local ? null : container.ParentContainer) {
                if (container._bindings.TryGetValue(type, out var list)) {
                    if (list.Count > 1) {
                        // Failures throw InvalidOperationException here, both for several matches
                        // and for none, where Zenject throws its own ZenjectException, so a catch
                        // for ZenjectException does not see them.
                        throw new InvalidOperationException($"Found multiple matches when only one was expected for type '{type}'");
                    }
                    return container.Produce(list[0]);
                }
            }
            if (optional) {
                return null;
            }
            throw new InvalidOperationException($"Unable to resolve '{type}'");
        }

        static Type CollectionElementType(Type type)
        {
            if (type.IsArray) {
                return type.GetElementType();
            }
            if (type.IsGenericType) {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>) || definition == typeof(IEnumerable<>) || definition == typeof(IList<>) || definition == typeof(IReadOnlyList<>)) {
                    return type.GetGenericArguments()[0];
                }
            }
            return null;
        }

        object ResolveAll(Type collectionType, Type elementType, InjectSources source)
        {
            var items = new List<object>();
            for (var container = this; container != null; container = source == InjectSources.Local ? null : container.ParentContainer) {
                if (container._bindings.TryGetValue(elementType, out var list)) {
                    foreach (var binding in list.ToArray()) {
                        items.Add(container.Produce(binding));
                    }
                }
            }
            var array = Array.CreateInstance(elementType, items.Count);
            for (int i = 0; i < items.Count; i++) {
                array.SetValue(items[i], i);
            }
            if (collectionType.IsArray) {
                return array;
            }
            var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var item in array) {
                result.Add(item);
            }
            return result;
        }

        object Produce(Binding binding)
        {
            if (binding.HasInstance) {
                return binding.FromHierarchy ? binding.Instance : InjectIfQueued(binding.Instance);
            }
            if (!_building.Add(binding)) {
                throw new InvalidOperationException($"Circular dependency while building '{binding.ConcreteType}'");
            }
            try {
                // A single is kept as soon as it is constructed, so its [Inject] members may depend on it in a circle.
                void Keep(object instance) { if (binding.Single) { binding.Instance = instance; binding.HasInstance = true; } }
                var instance = binding.Factory != null ? binding.Factory(this) : Instantiate(binding.ConcreteType, Keep);
                Keep(instance);
                return binding.FromHierarchy ? instance : InjectIfQueued(instance);
            } finally {
                _building.Remove(binding);
            }
        }

        object InjectIfQueued(object instance)
        {
            if (instance != null && _queuedForInject.Remove(instance)) {
                Inject(instance);
            }
            return instance;
        }

        // ---- building and injecting ----

        /// <summary>Constructs a plain C# type through its [Inject] constructor, else its one public constructor, else the one with
        /// the fewest parameters (as Zenject picks), then injects it.</summary>
        internal object Instantiate(Type concreteType, Action<object> constructed = null)
        {
            if (concreteType.IsAbstract || typeof(Component).IsAssignableFrom(concreteType)) {
                throw new InvalidOperationException($"Can't construct '{concreteType}': bind it From an instance, method or component");
            }
            var constructors = concreteType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttributeBase), true))
                ?? (constructors.Count(c => c.IsPublic) == 1 ? constructors.Single(c => c.IsPublic) : null)
                ?? constructors.OrderBy(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"'{concreteType}' has no constructor");
            var arguments = constructor.GetParameters().Select(ResolveParameter).ToArray();
            var instance = constructor.Invoke(arguments);
            constructed?.Invoke(instance);
            Inject(instance);
            return instance;
        }

        object ResolveParameter(ParameterInfo parameter)
        {
            var attribute = parameter.GetCustomAttribute<InjectAttributeBase>(true);
            var value = Resolve(parameter.ParameterType, parameter.HasDefaultValue || attribute?.Optional == true, attribute?.Source ?? InjectSources.Any);
            return value == null && parameter.HasDefaultValue ? parameter.DefaultValue : value;
        }

        /// <summary>Fills the [Inject] fields and properties, from the base class down, then calls the [Inject] methods.</summary>
        public void Inject(object injectable)
        {
            var types = new List<Type>();
            for (var type = injectable.GetType(); type != null && type != typeof(object); type = type.BaseType) {
                types.Insert(0, type);
            }
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in types) {
                foreach (var field in type.GetFields(declared)) {
                    var attribute = field.GetCustomAttribute<InjectAttributeBase>(true);
                    if (attribute != null) {
                        var value = Resolve(field.FieldType, attribute.Optional, attribute.Source);
                        if (value != null) {
                            field.SetValue(injectable, value);
                        }
                    }
                }
                foreach (var property in type.GetProperties(declared)) {
                    var attribute = property.GetCustomAttribute<InjectAttributeBase>(true);
                    if (attribute != null) {
                        var value = Resolve(property.PropertyType, attribute.Optional, attribute.Source);
                        if (value != null) {
                            property.GetSetMethod(true).Invoke(injectable, new[] { value });
                        }
                    }
                }
            }
            foreach (var type in types) {
                foreach (var method in type.GetMethods(declared)) {
                    if (method.IsDefined(typeof(InjectAttributeBase), true)) {
                        method.Invoke(injectable, method.GetParameters().Select(ResolveParameter).ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Injects the MonoBehaviours of the GameObject and its children, inactive ones too. A GameObjectContext
        /// below is built with this container as parent and injects its own part of the hierarchy.
        /// </summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in InjectableBehaviours(gameObject)) {
                Inject(behaviour);
            }
        }

        internal static IEnumerable<MonoBehaviour> InjectableBehaviours(GameObject gameObject, bool ownContext = false)
        {
            var context = ownContext ? null : gameObject.GetComponent<GameObjectContext>();
            if (context != null) {
                yield return context;
                yield break;
            }
            foreach (var behaviour in gameObject.GetComponents<MonoBehaviour>()) {
                yield return behaviour;
            }
            foreach (Transform child in gameObject.transform) {
                foreach (var behaviour in InjectableBehaviours(child.gameObject)) {
                    yield return behaviour;
                }
            }
        }

        public T Instantiate<T>(T original, Transform parent) where T : class
        {
            // The clone is made while the original is active, unlike Zenject's prefab
            // instantiation, which makes the copy inactive first. Unity runs the Awake of the
            // copy's active scripts inside Object.Instantiate, so here they wake before
            // InjectGameObject fills their [Inject] members.
            var clone = UnityEngine.Object.Instantiate((UnityEngine.Object)(object)original, parent);
            InjectGameObject(clone as GameObject ?? ((Component)clone).gameObject);
            return (T)(object)clone;
        }

        internal object InstantiatePrefabForComponent(Type type, UnityEngine.Object prefab)
        {
            var prefabObject = prefab as GameObject ?? ((Component)prefab).gameObject;
            // As Zenject does: the copy is made inactive and injected before its scripts wake.
            var active = prefabObject.activeSelf;
            prefabObject.SetActive(false);
            var clone = UnityEngine.Object.Instantiate(prefabObject, DefaultParent);
            prefabObject.SetActive(active);
            InjectGameObject(clone);
            clone.SetActive(active);
            return clone.GetComponentInChildren(type, true)
                ?? throw new InvalidOperationException($"The new prefab '{prefab.name}' has no component of type '{type}'");
        }

        internal Component FindComponentInHierarchy(Type type, bool includeInactive)
        {
            if (HierarchyRoots == null) {
                return (Component)UnityEngine.Object.FindObjectOfType(type, includeInactive);
            }
            return HierarchyRoots().Select(root => root.GetComponentInChildren(type, includeInactive)).FirstOrDefault(c => c != null);
        }

        // ---- life cycle ----

        /// <summary>Builds what is bound as IInitializable in this container and initializes each once.</summary>
        internal void Initialize()
        {
            // Only the order in which the bindings were made decides the order of Initialize calls
            // here. Zenject's InitializableManager first sorts them by execution-order priority.
            foreach (var binding in _ordered.Where(b => b.Contracts.Contains(typeof(IInitializable))).ToArray()) {
                var instance = Produce(binding);
                if (!_initialized.Contains(instance)) {
                    _initialized.Add(instance);
                    ((IInitializable)instance).Initialize();
                }
            }
        }

        /// <summary>Disposes, newest first, the built objects bound as IDisposable in this container.</summary>
        internal void Dispose()
        {
            if (_disposed) {
                return;
            }
            _disposed = true;
            var disposables = _ordered.Where(b => b.HasInstance && b.Contracts.Contains(typeof(IDisposable)))
                .Select(b => b.Instance).Distinct().Reverse().ToArray();
            // As Zenject does, one that throws is logged and the ones after it are still disposed.
            foreach (IDisposable disposable in disposables) {
                try {
                    disposable.Dispose();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}

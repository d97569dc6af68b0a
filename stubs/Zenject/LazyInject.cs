// Stand-in for Zenject's LazyInject<T>: T is resolved from the container on the first read of Value, so two
// services that need each other can both be built.
namespace Zenject
{
    public class LazyInject<T>
    {
        readonly DiContainer _container;
        T _value;
        bool _resolved;

        public LazyInject(DiContainer container) => _container = container;

        public T Value
        {
            get
            {
                if (!_resolved) { _value = (T)_container.Resolve(typeof(T)); _resolved = true; }
                return _value;
            }
        }
    }
}

using UnityEngine;

namespace VALVIDEX.Placement
{
    public static class ComponentProxyExtensions
    {
        /// <summary>
        /// The T on the component's object: a component that is a T, else the Proxy of a component
        /// that stands in for one (IProxy&lt;T&gt;).
        /// </summary>
        public static bool TryGetComponentProxy<T>(this Component component, out T result) where T : class
        {
            result = null;
            if (component == null)
                return false;

            if (component.TryGetComponent(out result))
                return true;

            foreach (var proxy in component.GetComponents<IProxy<T>>())
            {
                result = proxy.Proxy;
                if (result != null)
                    return true;
            }

            return false;
        }
    }
}

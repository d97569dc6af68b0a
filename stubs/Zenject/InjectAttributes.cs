// Stand-in for Zenject: the [Inject], [InjectOptional] and [InjectLocal] attributes and InjectSources.
using System;

namespace Zenject
{
    public enum InjectSources { Any, Local }

    /// <summary>Marks a field, property, method, constructor or parameter for injection.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method
        | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public abstract class InjectAttributeBase : Attribute
    {
        /// <summary>Leaves the member at its value when nothing is bound for it.</summary>
        public bool Optional { get; set; }

        /// <summary>Local looks only in the container doing the injection, not in its parents.</summary>
        public InjectSources Source { get; set; }
    }

    public class InjectAttribute : InjectAttributeBase
    {
    }

    public class InjectOptionalAttribute : InjectAttributeBase
    {
        public InjectOptionalAttribute() { Optional = true; }
    }

    public class InjectLocalAttribute : InjectAttributeBase
    {
        public InjectLocalAttribute() { Source = InjectSources.Local; }
    }
}

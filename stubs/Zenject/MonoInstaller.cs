// Stand-in for Zenject: MonoInstaller, a component whose InstallBindings binds into its context's container.
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject]
        DiContainer _container;

        /// <summary>The container of the context installing this installer.</summary>
        protected DiContainer Container => _container;

        public abstract void InstallBindings();
    }
}

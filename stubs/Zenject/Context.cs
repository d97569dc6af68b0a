// Stand-in for Zenject: Context, the base of the project, scene and GameObject contexts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        readonly List<MonoInstaller> _installers = new List<MonoInstaller>();

        /// <summary>The installers run by this context; those on its GameObject are added when it installs.</summary>
        public IEnumerable<MonoInstaller> Installers
        {
            get => _installers;
            set {
                _installers.Clear();
                _installers.AddRange(value);
            }
        }

        public abstract DiContainer Container { get; }

        /// <summary>Injects and runs the installers, then queues the context's MonoBehaviours for injection.</summary>
        protected void Install(DiContainer container, IEnumerable<GameObject> roots)
        {
            foreach (var onObject in GetComponents<MonoInstaller>()) {
                if (!_installers.Contains(onObject)) {
                    _installers.Add(onObject);
                }
            }
            var installers = _installers.ToArray();
            foreach (var installer in installers) {
                container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var root in roots.ToArray()) {
                foreach (var behaviour in DiContainer.InjectableBehaviours(root, root == gameObject)) {
                    if (behaviour != this && !(behaviour is MonoInstaller installer && installers.Contains(installer))) {
                        container.QueueForInject(behaviour);
                    }
                }
            }
        }

        /// <summary>Builds the NonLazy bindings and adds the kernel that initializes and disposes.</summary>
        protected void Resolve(DiContainer container)
        {
            container.ResolveRoots();
            gameObject.AddComponent<MonoKernel>().Container = container;
        }
    }
}

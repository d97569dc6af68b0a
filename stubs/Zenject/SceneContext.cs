// Stand-in for Zenject: SceneContext, the container of one scene, a child of the project container.
using System;
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : Context
    {
        DiContainer _container;

        /// <summary>When false, Awake does nothing and the owner calls Install and Resolve (or Run).</summary>
        public bool autoRun = true;

        public bool HasInstalled { get; private set; }
        public bool HasResolved { get; private set; }

        /// <summary>Raised once the scene's container has resolved.</summary>
        public event Action PostResolve;

        public override DiContainer Container => _container;

        protected void Awake()
        {
            if (autoRun) {
                Run();
            }
        }

        public void Run()
        {
            Install();
            Resolve();
        }

        public void Install()
        {
            var roots = gameObject.scene.GetRootGameObjects();
            _container = new DiContainer(ProjectContext.Instance.Container) { HierarchyRoots = () => gameObject.scene.GetRootGameObjects() };
            Install(_container, roots);
            HasInstalled = true;
        }

        public void Resolve()
        {
            Resolve(_container);
            HasResolved = true;
            PostResolve?.Invoke();
        }
    }
}

// Stand-in for Zenject: GameObjectContext, a container for one GameObject and its children.
using UnityEngine;

namespace Zenject
{
    public class GameObjectContext : Context
    {
        DiContainer _container;

        /// <summary>True once Construct has installed and resolved this context.</summary>
        public bool Initialized { get; private set; }

        public override DiContainer Container => _container;

        protected virtual void Awake()
        {
        }

        /// <summary>Called by the parent container when it injects this object; builds the child container.</summary>
        [Inject]
        public void Construct(DiContainer parentContainer)
        {
            if (Initialized) {
                return;
            }
            _container = new DiContainer(parentContainer) { HierarchyRoots = () => new[] { gameObject }, DefaultParent = transform };
            Install(_container, new[] { gameObject });
            Resolve(_container);
            Initialized = true;
        }
    }
}

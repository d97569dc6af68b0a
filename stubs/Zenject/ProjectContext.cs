// Stand-in for Zenject: ProjectContext, the one container above all scenes, kept across scene loads.
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : Context
    {
        static ProjectContext _instance;
        DiContainer _container;

        /// <summary>The project context; an empty one is made when none was built.</summary>
        public static ProjectContext Instance
        {
            get {
                if (_instance == null) {
                    new GameObject(nameof(ProjectContext)).AddComponent<ProjectContext>();
                }
                return _instance;
            }
        }

        public override DiContainer Container => _container;

        protected void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            _container = new DiContainer { HierarchyRoots = () => new[] { gameObject }, DefaultParent = transform };
            Install(_container, new[] { gameObject });
            Resolve(_container);
        }

        protected void OnDestroy()
        {
            if (_instance == this) {
                _instance = null;
            }
        }
    }
}

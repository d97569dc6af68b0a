// Stand-in for Zenject: ZenAutoInjecter, which a prefab holds so that a copy made with a plain Instantiate is injected
// from the nearest context above it (or the project context) when it wakes.
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class ZenAutoInjecter : MonoBehaviour
    {
        protected virtual void Awake()
        {
            var context = (Context)GetComponentInParent<Context>(true) ?? ProjectContext.Instance;
            context.Container.InjectGameObject(gameObject);
        }
    }
}

// Stand-in for Zenject: ZenAutoInjecter, the component a prefab carries so that a copy made with a plain Instantiate is
// injected when it wakes, from the context above it (a GameObjectContext or the scene's), else the project's.
using UnityEngine;

namespace Zenject
{
    public class ZenAutoInjecter : MonoBehaviour
    {
        protected virtual void Awake()
        {
            var context = transform.parent != null ? transform.parent.GetComponentInParent<Context>() : null;
            (context != null ? context.Container : ProjectContext.Instance.Container).InjectGameObject(gameObject);
        }
    }
}

// Stand-in for Zenject: MonoKernel, running a context's IInitializables at Start and IDisposables at OnDestroy.
using UnityEngine;

namespace Zenject
{
    public class MonoKernel : MonoBehaviour
    {
        internal DiContainer Container;

        public virtual void Start()
        {
            Container?.Initialize();
        }

        public virtual void OnDestroy()
        {
            Container?.Dispose();
        }
    }
}

// Stand-in for Unity's XR Plug-in Management: tries its loaders in order and keeps the first that
// initialises as the active loader (none on a desktop without a headset).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR.Management
{
    public class XRManagerSettings : ScriptableObject
    {
        private readonly List<XRLoader> _loaders = new List<XRLoader>();

        /// <summary>The loaders to try, in order (the project's XR settings; empty here).</summary>
        public List<XRLoader> loaders => _loaders;

        public XRLoader activeLoader { get; private set; }

        public IEnumerator InitializeLoader()
        {
            if (activeLoader != null)
                yield break;
            foreach (var loader in _loaders)
            {
                if (loader != null && loader.Initialize())
                {
                    activeLoader = loader;
                    yield break;
                }
                yield return null;
            }
        }

        public void StartSubsystems() => activeLoader?.Start();

        public void StopSubsystems() => activeLoader?.Stop();

        public void DeinitializeLoader()
        {
            if (activeLoader == null)
                return;
            activeLoader.Stop();
            activeLoader.Deinitialize();
            activeLoader = null;
        }
    }
}

// Stand-in for Unity's XR Plug-in Management: a loader brings up one XR provider's subsystems.
namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
        /// <summary>True when the provider's device is there and its subsystems were made.</summary>
        public virtual bool Initialize() => false;

        public virtual bool Start() => true;

        public virtual bool Stop() => true;

        public virtual bool Deinitialize() => true;
    }
}

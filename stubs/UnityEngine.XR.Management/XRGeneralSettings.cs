// Stand-in for Unity's XR Plug-in Management: the settings that hold the XR manager.
namespace UnityEngine.XR.Management
{
    public class XRGeneralSettings : ScriptableObject
    {
        private static XRGeneralSettings _instance;
        private XRManagerSettings _manager;

        public static XRGeneralSettings Instance => _instance ??= CreateInstance<XRGeneralSettings>();

        public XRManagerSettings Manager => _manager ??= CreateInstance<XRManagerSettings>();
    }
}

// Stand-in for the Unity engine's legacy XR settings (UnityEngine.XR.XRSettings): a desktop with no
// XR device; loading a device that is not listed loads none.
using System;

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static string[] supportedDevices { get; } = { "None" };
        public static string loadedDeviceName { get; private set; } = "";
        public static bool enabled { get; set; }

        public static void LoadDeviceByName(string deviceName)
        {
            loadedDeviceName = Array.IndexOf(supportedDevices, deviceName) >= 0 && deviceName != "None" ? deviceName : "";
            if (loadedDeviceName == "") enabled = false;
        }
    }
}

// Stand-in for the Unity engine: prefab assets, which here are built in code as no asset files are loaded.
using System;

namespace UnityEngine
{
    public static class PrefabAsset
    {
        /// <summary>Stand-in only: a GameObject outside any scene, as a prefab asset is: its scripts do not run, and Instantiate copies it into the scene.</summary>
        public static GameObject Create(string name, params Type[] components)
        {
            var prev = HeadlessPlayer.CreatingAsset;
            HeadlessPlayer.CreatingAsset = true;
            try { return new GameObject(name, components); }
            finally { HeadlessPlayer.CreatingAsset = prev; }
        }
    }
}

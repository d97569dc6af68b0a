// Stand-in for the Unity engine: ScriptableObject (an asset object; OnEnable/Awake when made).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>
        /// Every instance, made with new or by CreateInstance, joins the asset list. Unity warns
        /// about one made with new; this stub does not, and only CreateInstance wakes it.
        /// </summary>
        public ScriptableObject() { HeadlessPlayer.AddAsset(this); }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in SafeTypes(a)) if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        static Type[] SafeTypes(System.Reflection.Assembly a) { try { return a.GetTypes(); } catch { return new Type[0]; } }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.Normalize(so);
            so.Wake();
            return so;
        }
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Invoke("OnDisable");
            Invoke("OnDestroy");
            m_Destroyed = true;
        }
        internal override Object CloneAsset()
        {
            var copy = (ScriptableObject)base.CloneAsset();
            copy.Wake();
            return copy;
        }

        internal void Wake()
        {
            Invoke("Awake");
            Invoke("OnEnable");
        }
        void Invoke(string n)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(n, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); } catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
                return;
            }
        }
        public void SetDirty() { }
    }
}

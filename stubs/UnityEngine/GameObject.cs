// Stand-in for the Unity engine: GameObject (components, activation, scenes, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentsList = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;
        internal Scene m_Scene;
        internal bool IsAsset;   // a prefab-like object outside any scene: its scripts do not run

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.Attach(this);
            ComponentsList.Add(m_Transform);
            if (HeadlessPlayer.CreatingAsset) IsAsset = true;
            else { m_Scene = SceneManager.GetActiveScene(); HeadlessPlayer.AddRoot(this); }
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => m_Transform.parent != null ? m_Transform.root.gameObject.m_Scene : m_Scene;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
        internal bool Runs => !IsAssetRoot() && activeInHierarchy;
        internal bool IsAssetRoot() => m_Transform.root.gameObject.IsAsset;

        public bool CompareTag(string t) => tag == t;
        internal void SetActiveQuiet(bool v) => m_ActiveSelf = v;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = Runs;
            m_ActiveSelf = value;
            bool after = Runs;
            if (before != after) Lifecycle.HierarchyActivationChanged(this, after);
        }

        internal void MoveToScene(Scene s)
        {
            if (m_Transform.parent != null) m_Transform.SetParent(null, true);
            SceneManager.MoveGameObjectToScene(this, s);
        }

        internal void ReplaceTransform(Transform t)
        {
            var old = m_Transform;
            t.Attach(this);
            t.CopyFrom(old);
            ComponentsList[ComponentsList.IndexOf(old)] = t;
            m_Transform = t;
            old.m_Destroyed = true;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) { ReplaceTransform(new RectTransform()); return m_Transform; }
                return m_Transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
                return null;
            var c = Component.Create(type, this);
            ComponentsList.Add(c);
            // As Unity's serializer, before any script wakes (a parent's Awake may read a child's serialized class).
            SerializedFields.Normalize(c);
            Lifecycle.ComponentAdded(c);
            return c;
        }

        internal IEnumerable<Component> Live => ComponentsList.Where(c => !c.m_Destroyed);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => Live.FirstOrDefault(c => c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Live.OfType<T>()); }
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();
        public void GetComponents(Type type, List<Component> results) { results.Clear(); results.AddRange(GetComponents(type)); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_Transform.ChildList.ToArray())
                foreach (var g in ch.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
            => SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
            => SelfAndAncestors(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in Live.OfType<MonoBehaviour>().ToArray()) any |= Lifecycle.Invoke(c, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        /// <summary>
        /// Unlike Unity, this stub ignores the options argument and always sends with
        /// DontRequireReceiver to each object, so no error is logged when nothing on the chain
        /// receives the message. Unity logs an error under RequireReceiver when there is no
        /// receiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        { foreach (var g in SelfAndAncestors(false).ToArray()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver); }
        /// <summary>
        /// Like SendMessageUpwards, this ignores options and never logs a missing receiver. Unity
        /// logs an error under RequireReceiver when no object in the hierarchy handles the message.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        { foreach (var g in SelfAndDescendants(false).ToArray()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver); }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string first = i < 0 ? path : path.Substring(0, i);
                foreach (var r in HeadlessPlayer.SceneRoots().Where(g => g.activeInHierarchy && g.name == first))
                {
                    if (i < 0) return r;
                    var t = r.transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return HeadlessPlayer.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives null in this stub, since tags are compared as plain
        /// strings. Unity throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => HeadlessPlayer.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => HeadlessPlayer.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        /// <summary>
        /// This stub gives the object only a MeshFilter holding a new empty Mesh named after the
        /// type, plus a MeshRenderer. Unity also adds a matching collider (a MeshCollider for Plane
        /// and Quad) and fills the mesh with real geometry.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Lifecycle.DestroyGameObject(this);
        }
    }
}

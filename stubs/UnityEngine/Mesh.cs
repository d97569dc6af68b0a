// Stand-in for the Unity engine: Mesh (keeps its vertex data; bounds worked out from the vertices), MeshFilter, Renderer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0], m_UV3 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<(int[] indices, MeshTopology topology)> m_SubMeshes = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) };
        public Mesh() { HeadlessPlayer.AddAsset(this); }

        /// <summary>
        /// Assigning vertices recalculates bounds here, while the triangles setter below does not.
        /// </summary>
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector2[] uv3 { get => (Vector2[])m_UV3.Clone(); set => m_UV3 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
        public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
        public int[] triangles
        {
            get => m_SubMeshes.Where(s => s.topology == MeshTopology.Triangles).SelectMany(s => s.indices).ToArray();
            set { m_SubMeshes = new List<(int[], MeshTopology)> { ((int[])(value ?? new int[0]).Clone(), MeshTopology.Triangles) }; }
        }
        public int vertexCount => m_Vertices.Length;
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add((new int[0], MeshTopology.Triangles)); if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }
        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public bool isReadable => true;

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetVertices(Vector3[] v) => vertices = v;
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetNormals(Vector3[] v) => normals = v;
        public void GetNormals(List<Vector3> v) { v.Clear(); v.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> v) => tangents = v.ToArray();
        public void SetColors(List<Color> v) => colors = v.ToArray();
        public void SetColors(Color[] v) => colors = v;
        public void SetColors(List<Color32> v) => colors32 = v.ToArray();
        public void SetColors(Color32[] v) => colors32 = v;
        /// <summary>
        /// Only channels 0 and 1 are kept: any other channel is ignored, including channel 2, which
        /// the uv3 property holds. Unity supports channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); else if (channel == 1) uv2 = v.ToArray(); }
        public void SetUVs(int channel, Vector2[] v) { if (channel == 0) uv = v; else if (channel == 1) uv2 = v; }
        /// <summary>
        /// Any channel other than 0 reads the uv2 array.
        /// </summary>
        public void GetUVs(int channel, List<Vector2> v) { v.Clear(); v.AddRange(channel == 0 ? m_UV : m_UV2); }
        /// <summary>
        /// calculateBounds is ignored, so bounds stay as they were. Unity recalculates them when it
        /// is true. An index past subMeshCount grows the list here, where Unity reports an error.
        /// </summary>
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_SubMeshes[submesh] = ((int[])t.Clone(), MeshTopology.Triangles); }
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds = true) => SetTriangles(t.ToArray(), submesh, calculateBounds);
        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].indices.Clone();
        public void GetTriangles(List<int> t, int submesh) { t.Clear(); t.AddRange(m_SubMeshes[submesh].indices); }
        /// <summary>
        /// As in SetTriangles, calculateBounds is ignored and the submesh list grows to fit the
        /// index.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_SubMeshes[submesh] = ((int[])indices.Clone(), topology); }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds);
        public int[] GetIndices(int submesh) => (int[])m_SubMeshes[submesh].indices.Clone();
        public void GetIndices(List<int> indices, int submesh, bool applyBaseVertex = true) { indices.Clear(); indices.AddRange(m_SubMeshes[submesh].indices); }
        public int vertexAttributeCount => 1 + (m_Normals.Length > 0 ? 1 : 0) + (m_Tangents.Length > 0 ? 1 : 0) + (m_Colors.Length > 0 ? 1 : 0) + (m_UV.Length > 0 ? 1 : 0) + (m_UV2.Length > 0 ? 1 : 0);
        public void GetColors(List<Color> v) { v.Clear(); v.AddRange(m_Colors); }
        /// <summary>The attributes the mesh holds, in Unity's order (position first).</summary>
        public void GetVertexAttributes(List<Rendering.VertexAttributeDescriptor> attributes)
        {
            attributes.Clear();
            attributes.Add(new Rendering.VertexAttributeDescriptor(Rendering.VertexAttribute.Position));
            if (m_Normals.Length > 0) attributes.Add(new Rendering.VertexAttributeDescriptor(Rendering.VertexAttribute.Normal));
            if (m_Tangents.Length > 0) attributes.Add(new Rendering.VertexAttributeDescriptor(Rendering.VertexAttribute.Tangent, dimension: 4));
            if (m_Colors.Length > 0) attributes.Add(new Rendering.VertexAttributeDescriptor(Rendering.VertexAttribute.Color, dimension: 4));
            if (m_UV.Length > 0) attributes.Add(new Rendering.VertexAttributeDescriptor(Rendering.VertexAttribute.TexCoord0, dimension: 2));
            if (m_UV2.Length > 0) attributes.Add(new Rendering.VertexAttributeDescriptor(Rendering.VertexAttribute.TexCoord1, dimension: 2));
        }
        public Rendering.VertexAttributeDescriptor[] GetVertexAttributes() { var list = new List<Rendering.VertexAttributeDescriptor>(); GetVertexAttributes(list); return list.ToArray(); }
        public Rendering.VertexAttributeDescriptor GetVertexAttribute(int index) { var list = new List<Rendering.VertexAttributeDescriptor>(); GetVertexAttributes(list); return list[index]; }
        public bool HasVertexAttribute(Rendering.VertexAttribute attribute) { var list = new List<Rendering.VertexAttributeDescriptor>(); GetVertexAttributes(list); return list.Exists(a => a.attribute == attribute); }
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray(new[] { mesh });
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh[] meshes) => new MeshDataArray(meshes);
        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes) => new MeshDataArray(meshes.ToArray());

        /// <summary>A read-only view of meshes' data (the stand-in copies from the meshes).</summary>
        public struct MeshDataArray : IDisposable
        {
            readonly Mesh[] m_Meshes;
            internal MeshDataArray(Mesh[] meshes) { m_Meshes = meshes; }
            public int Length => m_Meshes.Length;
            public MeshData this[int index] => new MeshData(m_Meshes[index]);
            public void Dispose() { }
        }
        public struct MeshData
        {
            readonly Mesh m_Mesh;
            internal MeshData(Mesh mesh) { m_Mesh = mesh; }
            public int vertexCount => m_Mesh.vertexCount;
            public int subMeshCount => m_Mesh.subMeshCount;
            public Rendering.IndexFormat indexFormat => m_Mesh.indexFormat;
            public void GetVertices(Unity.Collections.NativeArray<Vector3> outVertices) { var v = m_Mesh.m_Vertices; for (int i = 0; i < v.Length && i < outVertices.Length; i++) outVertices[i] = v[i]; }
            public void GetNormals(Unity.Collections.NativeArray<Vector3> outNormals) { var v = m_Mesh.m_Normals; for (int i = 0; i < v.Length && i < outNormals.Length; i++) outNormals[i] = v[i]; }
            public UnityEngine.Rendering.SubMeshDescriptor GetSubMesh(int index) => m_Mesh.GetSubMesh(index);
            public bool HasVertexAttribute(Rendering.VertexAttribute attribute) => m_Mesh.HasVertexAttribute(attribute);
            public void GetUVs(int channel, Unity.Collections.NativeArray<Vector2> outUVs) { var v = channel == 0 ? m_Mesh.m_UV : m_Mesh.m_UV2; for (int i = 0; i < v.Length && i < outUVs.Length; i++) outUVs[i] = v[i]; }
            public void GetIndices(Unity.Collections.NativeArray<int> outIndices, int submesh, bool applyBaseVertex = true) { var v = m_Mesh.m_SubMeshes[submesh].indices; for (int i = 0; i < v.Length && i < outIndices.Length; i++) outIndices[i] = v[i]; }
            public void GetIndices(Unity.Collections.NativeArray<ushort> outIndices, int submesh, bool applyBaseVertex = true) { var v = m_Mesh.m_SubMeshes[submesh].indices; for (int i = 0; i < v.Length && i < outIndices.Length; i++) outIndices[i] = (ushort)v[i]; }
        }
        public MeshTopology GetTopology(int submesh) => m_SubMeshes[submesh].topology;
        public void SetIndices(List<int> indices, int indicesStart, int indicesLength, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_SubMeshes[submesh] = (indices.Skip(indicesStart).Take(indicesLength).Select(i => i + baseVertex).ToArray(), topology); }
        public UnityEngine.Rendering.SubMeshDescriptor GetSubMesh(int index) { int start = 0; for (int i = 0; i < index; i++) start += m_SubMeshes[i].indices.Length; return new UnityEngine.Rendering.SubMeshDescriptor(start, m_SubMeshes[index].indices.Length, m_SubMeshes[index].topology); }
        public uint GetIndexCount(int submesh) => (uint)m_SubMeshes[submesh].indices.Length;
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout) { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0]; m_SubMeshes = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) }; bounds = default; }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            var b = new Bounds(); b.SetMinMax(mn, mx); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var (idx, topo) in m_SubMeshes)
                if (topo == MeshTopology.Triangles)
                    for (int i = 0; i + 2 < idx.Length; i += 3)
                    {
                        var f = Vector3.Cross(m_Vertices[idx[i + 1]] - m_Vertices[idx[i]], m_Vertices[idx[i + 2]] - m_Vertices[idx[i]]);
                        n[idx[i]] += f; n[idx[i + 1]] += f; n[idx[i + 2]] += f;
                    }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
        /// <summary>
        /// Tangents are all zero, with one per vertex, unlike Unity, which computes them from
        /// normals and UVs.
        /// </summary>
        public void RecalculateTangents() { m_Tangents = new Vector4[m_Vertices.Length]; }
        /// <summary>
        /// Optimize, OptimizeReorderVertexBuffer and the calls below do nothing.
        /// UploadMeshData(true) leaves the mesh readable, and isReadable stays true, unlike Unity.
        /// </summary>
        public void Optimize() { }
        public void OptimizeReorderVertexBuffer() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void MarkDynamic() { }
        public void MarkModified() { }
        internal override Object CloneAsset()
        {
            var m = new Mesh { m_Vertices = m_Vertices, m_Normals = m_Normals, m_Tangents = m_Tangents, m_UV = m_UV, m_UV2 = m_UV2, m_Colors = m_Colors, bounds = bounds, indexFormat = indexFormat };
            m.m_SubMeshes = m_SubMeshes.ToList();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh
        {
            // Returns the shared mesh itself and creates one only when none is set. Unity gives
            // this component its own copy of the shared mesh the first time.
            get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; }
            set => m_Mesh = value;
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This only checks the enabled flag and whether the object is active. Unity reports
        /// whether any camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
        public Material material
        {
            // Returns the shared material, unlike Unity, which makes a per-renderer copy. A
            // Standard material is created only when the list is empty.
            get { if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) }; return m_Materials[0]; }
            set => sharedMaterial = value;
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        /// <summary>
        /// Gives copies of the shared list, not per-renderer material copies as in Unity.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
        public void GetMaterials(List<Material> m) => GetSharedMaterials(m);
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                return WorldBounds(transform, mf.sharedMesh.bounds);
            }
        }
        internal static Bounds WorldBounds(Transform t, Bounds lb)
        {
            var m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
        public Bounds localBounds { get { var mf = GetComponent<MeshFilter>(); return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : default; } }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int rendererPriority { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public bool forceRenderingOff { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;
        readonly Dictionary<string, object> m_Block = new Dictionary<string, object>();
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block.Clear(); if (properties != null) foreach (var kv in properties.Values) m_Block[kv.Key] = kv.Value; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); foreach (var kv in m_Block) dest.Values[kv.Key] = kv.Value; }
        public bool HasPropertyBlock() => m_Block.Count > 0;
    }
    public class MeshRenderer : Renderer { public Mesh additionalVertexStreams { get; set; } }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public bool isEmpty => Values.Count == 0;
        public void Clear() => Values.Clear();
        public void SetColor(string n, Color c) => Values[n] = c;
        public void SetColor(int id, Color c) => Values[Shader.NameOf(id)] = c;
        public Color GetColor(string n) => Values.TryGetValue(n, out var v) && v is Color c ? c : default;
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetFloat(string n, float f) => Values[n] = f;
        public void SetFloat(int id, float f) => Values[Shader.NameOf(id)] = f;
        public float GetFloat(string n) => Values.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetVector(string n, Vector4 v) => Values[n] = v;
        public void SetVector(int id, Vector4 v) => Values[Shader.NameOf(id)] = v;
        public void SetTexture(string n, Texture t) => Values[n] = t;
        public void SetTexture(int id, Texture t) => Values[Shader.NameOf(id)] = t;
        public void SetMatrix(string n, Matrix4x4 m) => Values[n] = m;
        public void SetInt(string n, int v) => Values[n] = (float)v;
        public void SetInt(int id, int v) => Values[Shader.NameOf(id)] = (float)v;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

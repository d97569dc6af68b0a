// Part of the glTFast stand-in: parses glTF JSON (or a GLB container), reads accessors from its
// buffers and builds nodes, meshes and materials, turning glTF's right-handed space into Unity's
// left-handed one (x mirrored, triangle winding reversed).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using GLTFast.Materials;
using UnityEngine;

namespace GLTFast
{
    sealed class GltfReader
    {
        const string ShaderPrefix = "Shader Graphs/glTF-";

        JsonElement _root;
        readonly List<byte[]> _buffers = new List<byte[]>();
        readonly Dictionary<int, UnityEngine.Material> _materials = new Dictionary<int, UnityEngine.Material>();
        readonly Dictionary<int, (Mesh mesh, int[] materials)> _meshes = new Dictionary<int, (Mesh, int[])>();

        public static async Task<GltfReader> Read(byte[] data, Func<string, Task<byte[]>> fetch)
        {
            var reader = new GltfReader();
            byte[] binChunk = null;
            string json;
            if (data.Length >= 12 && BitConverter.ToUInt32(data, 0) == 0x46546C67) // "glTF"
            {
                json = null;
                int offset = 12;
                while (offset + 8 <= data.Length)
                {
                    int length = BitConverter.ToInt32(data, offset);
                    uint type = BitConverter.ToUInt32(data, offset + 4);
                    if (type == 0x4E4F534A) json = Encoding.UTF8.GetString(data, offset + 8, length); // JSON
                    else if (type == 0x004E4942) binChunk = data.AsSpan(offset + 8, length).ToArray(); // BIN
                    offset += 8 + ((length + 3) & ~3);
                }
                if (json == null) throw new FormatException("GLB without a JSON chunk.");
            }
            else
            {
                json = Encoding.UTF8.GetString(data);
            }

            // extensionsRequired is not checked in this stub, whereas glTFast fails a load that
            // requires an extension it does not support.
            reader._root = JsonDocument.Parse(json).RootElement;
            if (reader._root.TryGetProperty("buffers", out var buffers))
            {
                foreach (var buffer in buffers.EnumerateArray())
                {
                    if (!buffer.TryGetProperty("uri", out var uriElement))
                    {
                        reader._buffers.Add(binChunk ?? throw new FormatException("Buffer without uri outside a GLB."));
                        continue;
                    }
                    string uri = uriElement.GetString();
                    if (uri.StartsWith("data:", StringComparison.Ordinal))
                        reader._buffers.Add(Convert.FromBase64String(uri.Substring(uri.IndexOf(',') + 1)));
                    else
                        reader._buffers.Add(await fetch(uri));
                }
            }
            return reader;
        }

        static bool TryArray(JsonElement e, string name, out JsonElement array)
            => e.TryGetProperty(name, out array) && array.ValueKind == JsonValueKind.Array;

        static float[] Floats(JsonElement e, string name, params float[] fallback)
        {
            if (!TryArray(e, name, out var array)) return fallback;
            var result = new float[array.GetArrayLength()];
            int i = 0;
            foreach (var v in array.EnumerateArray()) result[i++] = v.GetSingle();
            return result;
        }

        public void InstantiateDefaultScene(Transform parent)
        {
            var nodeIndices = new List<int>();
            string sceneName = "Scene";
            if (TryArray(_root, "scenes", out var scenes) && scenes.GetArrayLength() > 0)
            {
                int sceneIndex = _root.TryGetProperty("scene", out var s) ? s.GetInt32() : 0;
                var scene = scenes[sceneIndex];
                if (scene.TryGetProperty("name", out var n)) sceneName = n.GetString();
                if (TryArray(scene, "nodes", out var nodes))
                    foreach (var node in nodes.EnumerateArray()) nodeIndices.Add(node.GetInt32());
            }
            else if (TryArray(_root, "nodes", out var allNodes))
            {
                // No scenes: every node that is nobody's child is a root.
                var children = new HashSet<int>();
                foreach (var node in allNodes.EnumerateArray())
                    if (TryArray(node, "children", out var c))
                        foreach (var child in c.EnumerateArray()) children.Add(child.GetInt32());
                for (int i = 0; i < allNodes.GetArrayLength(); i++)
                    if (!children.Contains(i)) nodeIndices.Add(i);
            }

            var sceneObject = new GameObject(sceneName);
            sceneObject.transform.SetParent(parent, false);
            foreach (int index in nodeIndices) CreateNode(index, sceneObject.transform);
        }

        void CreateNode(int index, Transform parent)
        {
            var node = _root.GetProperty("nodes")[index];
            var go = new GameObject(node.TryGetProperty("name", out var n) ? n.GetString() : "Node-" + index);
            var t = go.transform;
            t.SetParent(parent, false);

            Vector3 position;
            Quaternion rotation;
            Vector3 scale;
            if (TryArray(node, "matrix", out _))
            {
                Decompose(Floats(node, "matrix"), out position, out rotation, out scale);
            }
            else
            {
                var p = Floats(node, "translation", 0, 0, 0);
                var r = Floats(node, "rotation", 0, 0, 0, 1);
                var s = Floats(node, "scale", 1, 1, 1);
                position = new Vector3(p[0], p[1], p[2]);
                rotation = new Quaternion(r[0], r[1], r[2], r[3]);
                scale = new Vector3(s[0], s[1], s[2]);
            }
            t.localPosition = new Vector3(-position.x, position.y, position.z);
            t.localRotation = new Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
            t.localScale = scale;

            // Only a mesh is attached to a node here, while glTFast also creates cameras,
            // KHR_lights_punctual lights and skinned mesh renderers for a node's camera, light and
            // skin.
            if (node.TryGetProperty("mesh", out var meshIndex))
            {
                var (mesh, materials) = GetMesh(meshIndex.GetInt32());
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var materialArray = new UnityEngine.Material[materials.Length];
                for (int i = 0; i < materials.Length; i++) materialArray[i] = GetMaterial(materials[i]);
                go.AddComponent<MeshRenderer>().sharedMaterials = materialArray;
            }

            if (TryArray(node, "children", out var children))
                foreach (var child in children.EnumerateArray()) CreateNode(child.GetInt32(), t);
        }

        static void Decompose(float[] m, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            // Column-major: columns 0..2 are the scaled axes, column 3 the translation.
            var x = new Vector3(m[0], m[1], m[2]);
            var y = new Vector3(m[4], m[5], m[6]);
            var z = new Vector3(m[8], m[9], m[10]);
            position = new Vector3(m[12], m[13], m[14]);
            scale = new Vector3(x.magnitude, y.magnitude, z.magnitude);
            if (scale.x > 0) x /= scale.x;
            if (scale.y > 0) y /= scale.y;
            if (scale.z > 0) z /= scale.z;
            float trace = x.x + y.y + z.z;
            float qx, qy, qz, qw;
            if (trace > 0)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                qw = 0.25f * s; qx = (y.z - z.y) / s; qy = (z.x - x.z) / s; qz = (x.y - y.x) / s;
            }
            else if (x.x > y.y && x.x > z.z)
            {
                float s = MathF.Sqrt(1f + x.x - y.y - z.z) * 2f;
                qw = (y.z - z.y) / s; qx = 0.25f * s; qy = (y.x + x.y) / s; qz = (z.x + x.z) / s;
            }
            else if (y.y > z.z)
            {
                float s = MathF.Sqrt(1f + y.y - x.x - z.z) * 2f;
                qw = (z.x - x.z) / s; qx = (y.x + x.y) / s; qy = 0.25f * s; qz = (z.y + y.z) / s;
            }
            else
            {
                float s = MathF.Sqrt(1f + z.z - x.x - y.y) * 2f;
                qw = (x.y - y.x) / s; qx = (z.x + x.z) / s; qy = (z.y + y.z) / s; qz = 0.25f * s;
            }
            rotation = new Quaternion(qx, qy, qz, qw);
        }

        (Mesh, int[]) GetMesh(int index)
        {
            if (_meshes.TryGetValue(index, out var cached)) return cached;
            var meshJson = _root.GetProperty("meshes")[index];
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new[] { new List<Vector2>(), new List<Vector2>() };
            var submeshes = new List<(int[] indices, MeshTopology topology)>();
            var materials = new List<int>();
            bool allNormals = true;
            var allUvs = new[] { true, true };

            foreach (var primitive in meshJson.GetProperty("primitives").EnumerateArray())
            {
                // Only POSITION, NORMAL, TEXCOORD_0 and TEXCOORD_1 are read here; glTFast also
                // imports COLOR_0, TANGENT, joints and weights, and morph targets as blend shapes.
                var attributes = primitive.GetProperty("attributes");
                int baseVertex = vertices.Count;
                var positions = ReadAccessor(attributes.GetProperty("POSITION").GetInt32());
                int count = positions.Length / 3;
                for (int i = 0; i < count; i++) vertices.Add(new Vector3(-(float)positions[i * 3], (float)positions[i * 3 + 1], (float)positions[i * 3 + 2]));

                if (attributes.TryGetProperty("NORMAL", out var normalAccessor))
                {
                    var n = ReadAccessor(normalAccessor.GetInt32());
                    for (int i = 0; i < count; i++) normals.Add(new Vector3(-(float)n[i * 3], (float)n[i * 3 + 1], (float)n[i * 3 + 2]));
                }
                else allNormals = false;

                for (int channel = 0; channel < uvs.Length; channel++)
                {
                    if (attributes.TryGetProperty("TEXCOORD_" + channel, out var uvAccessor))
                    {
                        var uv = ReadAccessor(uvAccessor.GetInt32());
                        for (int i = 0; i < count; i++) uvs[channel].Add(new Vector2((float)uv[i * 2], 1f - (float)uv[i * 2 + 1]));
                    }
                    else allUvs[channel] = false;
                }

                int[] indices;
                if (primitive.TryGetProperty("indices", out var indexAccessor))
                {
                    var raw = ReadAccessor(indexAccessor.GetInt32());
                    indices = new int[raw.Length];
                    for (int i = 0; i < raw.Length; i++) indices[i] = baseVertex + (int)raw[i];
                }
                else
                {
                    indices = new int[count];
                    for (int i = 0; i < count; i++) indices[i] = baseVertex + i;
                }

                int mode = primitive.TryGetProperty("mode", out var m) ? m.GetInt32() : 4;
                MeshTopology topology;
                switch (mode)
                {
                    case 0: topology = MeshTopology.Points; break;
                    case 1: topology = MeshTopology.Lines; break;
                    case 3: topology = MeshTopology.LineStrip; break;
                    case 4: topology = MeshTopology.Triangles; break;
                    case 5: indices = FromStrip(indices); topology = MeshTopology.Triangles; break;
                    case 6: indices = FromFan(indices); topology = MeshTopology.Triangles; break;
                    default: throw new FormatException($"Unsupported primitive mode {mode}.");
                }
                if (topology == MeshTopology.Triangles)
                    for (int i = 0; i + 2 < indices.Length; i += 3) (indices[i + 1], indices[i + 2]) = (indices[i + 2], indices[i + 1]);

                submeshes.Add((indices, topology));
                materials.Add(primitive.TryGetProperty("material", out var material) ? material.GetInt32() : -1);
            }

            var mesh = new Mesh { name = meshJson.TryGetProperty("name", out var name) ? name.GetString() : "Mesh-" + index };
            if (vertices.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            if (allNormals && normals.Count == vertices.Count) mesh.SetNormals(normals);
            for (int channel = 0; channel < uvs.Length; channel++)
                if (allUvs[channel] && uvs[channel].Count == vertices.Count) mesh.SetUVs(channel, uvs[channel]);
            mesh.subMeshCount = submeshes.Count;
            for (int i = 0; i < submeshes.Count; i++) mesh.SetIndices(submeshes[i].indices, submeshes[i].topology, i);
            if (!allNormals) mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            var result = (mesh, materials.ToArray());
            _meshes[index] = result;
            return result;
        }

        static int[] FromStrip(int[] strip)
        {
            var list = new List<int>();
            for (int i = 0; i + 2 < strip.Length; i++)
            {
                if (i % 2 == 0) list.AddRange(new[] { strip[i], strip[i + 1], strip[i + 2] });
                else list.AddRange(new[] { strip[i + 1], strip[i], strip[i + 2] });
            }
            return list.ToArray();
        }

        static int[] FromFan(int[] fan)
        {
            var list = new List<int>();
            for (int i = 1; i + 1 < fan.Length; i++) list.AddRange(new[] { fan[0], fan[i], fan[i + 1] });
            return list.ToArray();
        }

        /// <summary>Every component of the accessor as a double, element after element.</summary>
        double[] ReadAccessor(int index)
        {
            var accessor = _root.GetProperty("accessors")[index];
            int count = accessor.GetProperty("count").GetInt32();
            int components = accessor.GetProperty("type").GetString() switch
            {
                "SCALAR" => 1, "VEC2" => 2, "VEC3" => 3, "VEC4" => 4, "MAT2" => 4, "MAT3" => 9, "MAT4" => 16,
                var other => throw new FormatException($"Unknown accessor type {other}."),
            };
            int componentType = accessor.GetProperty("componentType").GetInt32();
            bool normalized = accessor.TryGetProperty("normalized", out var norm) && norm.GetBoolean();
            int componentSize = componentType switch { 5120 or 5121 => 1, 5122 or 5123 => 2, 5125 or 5126 => 4, _ => throw new FormatException($"Unknown component type {componentType}.") };
            var result = new double[count * components];
            // Sparse accessors are not applied in this stub: an accessor without a bufferView
            // stays all zeros, and a sparse block on any accessor is ignored, whereas glTFast
            // writes the sparse values.
            if (!accessor.TryGetProperty("bufferView", out var viewIndex)) return result;

            var view = _root.GetProperty("bufferViews")[viewIndex.GetInt32()];
            var buffer = _buffers[view.GetProperty("buffer").GetInt32()];
            int offset = (view.TryGetProperty("byteOffset", out var vo) ? vo.GetInt32() : 0)
                       + (accessor.TryGetProperty("byteOffset", out var ao) ? ao.GetInt32() : 0);
            int stride = view.TryGetProperty("byteStride", out var bs) ? bs.GetInt32() : componentSize * components;

            for (int i = 0; i < count; i++)
            {
                int at = offset + i * stride;
                for (int c = 0; c < components; c++, at += componentSize)
                {
                    result[i * components + c] = componentType switch
                    {
                        5120 => normalized ? Math.Max((sbyte)buffer[at] / 127.0, -1) : (sbyte)buffer[at],
                        5121 => normalized ? buffer[at] / 255.0 : buffer[at],
                        5122 => normalized ? Math.Max(BitConverter.ToInt16(buffer, at) / 32767.0, -1) : BitConverter.ToInt16(buffer, at),
                        5123 => normalized ? BitConverter.ToUInt16(buffer, at) / 65535.0 : BitConverter.ToUInt16(buffer, at),
                        5125 => BitConverter.ToUInt32(buffer, at),
                        _ => BitConverter.ToSingle(buffer, at),
                    };
                }
            }
            return result;
        }


        UnityEngine.Material GetMaterial(int index)
        {
            if (_materials.TryGetValue(index, out var cached)) return cached;
            UnityEngine.Material material;
            if (index < 0)
            {
                material = new UnityEngine.Material(Shader.Find(ShaderPrefix + "pbrMetallicRoughness")) { name = "glTF-Default-Material" };
                material.SetColor(MaterialProperty.BaseColor, Color.white);
                material.SetInt(MaterialProperty.Cull, 2);
            }
            else
            {
                // Only base colour, the specular-glossiness factors and double-sidedness are set
                // in this stub; glTFast also applies textures, metallic and roughness factors,
                // emission, normal and occlusion maps and alpha mode.
                var json = _root.GetProperty("materials")[index];
                bool hasExtensions = json.TryGetProperty("extensions", out var extensions);
                JsonElement specGloss = default;
                bool isSpecGloss = hasExtensions && extensions.TryGetProperty("KHR_materials_pbrSpecularGlossiness", out specGloss);
                bool isUnlit = hasExtensions && extensions.TryGetProperty("KHR_materials_unlit", out _);
                string shader = isSpecGloss ? "pbrSpecularGlossiness" : isUnlit ? "unlit" : "pbrMetallicRoughness";
                material = new UnityEngine.Material(Shader.Find(ShaderPrefix + shader))
                {
                    name = json.TryGetProperty("name", out var name) ? name.GetString() : "Material-" + index,
                };

                // glTF colour factors are linear; the material keeps them in gamma space.
                var baseColor = json.TryGetProperty("pbrMetallicRoughness", out var pbr) ? Floats(pbr, "baseColorFactor", 1, 1, 1, 1) : new float[] { 1, 1, 1, 1 };
                material.SetColor(MaterialProperty.BaseColor, new Color(baseColor[0], baseColor[1], baseColor[2], baseColor[3]).gamma);
                if (isSpecGloss)
                {
                    var diffuse = Floats(specGloss, "diffuseFactor", 1, 1, 1, 1);
                    material.SetColor(MaterialProperty.DiffuseFactor, new Color(diffuse[0], diffuse[1], diffuse[2], diffuse[3]).gamma);
                    var specular = Floats(specGloss, "specularFactor", 1, 1, 1);
                    material.SetColor(MaterialProperty.SpecularFactor, new Color(specular[0], specular[1], specular[2], specular.Length > 3 ? specular[3] : 1));
                    material.SetFloat(MaterialProperty.GlossinessFactor, specGloss.TryGetProperty("glossinessFactor", out var g) ? g.GetSingle() : 1f);
                }
                bool doubleSided = json.TryGetProperty("doubleSided", out var ds) && ds.GetBoolean();
                material.SetInt(MaterialProperty.Cull, doubleSided ? 0 : 2);
            }
            _materials[index] = material;
            return material;
        }
    }
}

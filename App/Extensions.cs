using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using LocalisationUnits;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Utility extension methods.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// 30,000,000 divides evenly by 2, 3 and 4. Chunks cut at this size keep line, triangle and
    /// quad primitives whole.
    /// </summary>
    private const int MaxIndexCount = 30000000;
    /// <summary>
    /// A shared corner buffer avoids an allocation per call. GetWorldCorners fills it in the order
    /// bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    private static readonly Vector3[] WorldCorners = new Vector3[4];
    /// <summary>
    /// Holds one mesh's indices across the yields in SplitHugeMesh. Only one split may run at a
    /// time, or another split would clear it mid-loop.
    /// </summary>
    private static readonly List<int> Indices = new List<int>();

    #region Method Extensions

    /// <summary>
    /// Called to transform a local space bounds to world space.
    /// </summary>
    /// <param name="transform">Transform to use.</param>
    /// <param name="localBounds">Local space bounds.</param>
    /// <returns>World space bounds.</returns>
    public static Bounds TransformBounds(this Transform transform, Bounds localBounds)
    {
        // Gives the world axis-aligned box around the transformed local box. Rotation and scale
        // are included, so the result can be larger than the mesh's true world extent.
        var center = transform.TransformPoint(localBounds.center);

        // transform the local extents' axes
        var extents = localBounds.extents;
        var axisX = transform.TransformVector(extents.x, 0, 0);
        var axisY = transform.TransformVector(0, extents.y, 0);
        var axisZ = transform.TransformVector(0, 0, extents.z);

        // sum their absolute value to get the world extents
        extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
        extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
        extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

        return new Bounds { center = center, extents = extents };
    }

    /// <summary>
    /// Called to transform a local space bounds to world space.
    /// </summary>
    /// <param name="matrix4x4">Local matrix to use.</param>
    /// <param name="localBounds">Local space bounds.</param>
    /// <returns>World space bounds.</returns>
    public static Bounds TransformBounds(this Matrix4x4 matrix4x4, Bounds localBounds)
    {
        // MultiplyPoint3x4 ignores the projective row, so the matrix must be affine, such as
        // localToWorldMatrix.
        var center = matrix4x4.MultiplyPoint3x4(localBounds.center);

        // transform the local extents' axes
        var extents = localBounds.extents;
        var axisX = matrix4x4.MultiplyVector(new Vector3(extents.x, 0, 0));
        var axisY = matrix4x4.MultiplyVector(new Vector3(0, extents.y, 0));
        var axisZ = matrix4x4.MultiplyVector(new Vector3(0, 0, extents.z));

        // sum their absolute value to get the world extents
        extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
        extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
        extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

        return new Bounds { center = center, extents = extents };
    }

    /// <summary>
    /// Calculates the total sum of the floats in the list.
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public static float CalculateTotal(this List<float> list) => CalculateTotal(list, 0, list.Count);
    /// <summary>
    /// Calculates the total sum of the floats in the list from start inclusive to count exclusive.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="start"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static float CalculateTotal(this List<float> list, int start, int count)
    {
        float total = 0;
        // count acts as an exclusive end index, not a length. start 2 with count 5 sums indices 2,
        // 3 and 4.
        for (int i = start; i < count; i++)
        {
            total += list[i];
        }

        return total;
    }

    /// <summary>
    /// An overflow safe version of <see cref="CalculateTotal(List{float},Int32,Int32)"/>.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="start"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static float CalculateTotalClamped(this List<float> list, int start, int count) => CalculateTotal(list, start, Math.Min(list.Count, count));

    /// <summary>
    /// Calculates the screen space <see cref="Rect"/> of this rect transform.
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <returns></returns>
    public static Rect GetWorldRect(this RectTransform rectTransform)
    {
        rectTransform.GetWorldCorners(WorldCorners);
        var min = WorldCorners[0];
        var max = WorldCorners[2];
        // Uses world x and y only. Index 0 and 2 are opposite corners, so the size is positive for
        // an unrotated rect.
        return new Rect(min, max - min);
    }

    /// <summary>
    /// Attempts to get the canvas camera if it's using world space.
    /// </summary>
    /// <param name="canvas"></param>
    /// <returns>If <see cref="Canvas.renderMode" /> is <see cref="RenderMode.WorldSpace"/>, <see cref="Canvas.worldCamera"/>. Otherwise, null.</returns>
    public static Camera GetWorldCamera(this Canvas canvas) => canvas.renderMode == RenderMode.WorldSpace ? canvas.worldCamera : null;

    /// <summary>
    /// Attempts to retrieve the world position along the ray, otherwise returns the screen position.
    /// </summary>
    /// <param name="pointer"></param>
    /// <returns></returns>
    public static Vector3 GetWorldPosition(this UnityEngine.EventSystems.PointerEventData pointer) => pointer.pressEventCamera == null ? pointer.position : pointer.pointerCurrentRaycast.worldPosition;

    /// <summary>
    /// Estimates the screen space rectangle following the <see cref="transform"/> on the canvas with <see cref="canvasCamera"/>.
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="canvasCamera"></param>
    /// <returns></returns>
    public static Rect GetScreenSpaceRect(this RectTransform transform, Camera canvasCamera)
    {
        transform.GetWorldCorners(WorldCorners);
        // With a null camera, as for overlay canvases, WorldToScreenPoint returns the point's x
        // and y unchanged.
        var min = RectTransformUtility.WorldToScreenPoint(canvasCamera, WorldCorners[0]);
        var max = RectTransformUtility.WorldToScreenPoint(canvasCamera, WorldCorners[2]);
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>
    /// Recursively gathers all the layers for this parent transform.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="layers"></param>
    public static void GetLayersRecursive(this Transform parent, List<int> layers)
    {
        // Depth-first and parent first. SetLayersRecursive(List) reads the list back in this same
        // order.
        layers.Add(parent.gameObject.layer);

        foreach (Transform child in parent)
        {
            GetLayersRecursive(child, layers);
        }
    }

    /// <summary>
    /// Recursively sets all the layers from the list for this parent transform.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="layers"></param>
    public static void SetLayersRecursive(this Transform parent, List<int> layers)
    {
        // Consumes entries from the front in GetLayersRecursive's order. The hierarchy must be
        // unchanged since the list was gathered, and each node costs an O(n) shift.
        parent.gameObject.layer = layers[0];
        layers.RemoveAt(0);
        foreach (Transform child in parent)
        {
            SetLayersRecursive(child, layers);
        }
    }

    /// <summary>
    /// Recursively sets all the layers with <paramref name="layer"/> for this parent transform.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="layer"></param>
    public static void SetLayersRecursive(this Transform parent, int layer)
    {
        parent.gameObject.layer = layer;
        foreach (Transform child in parent)
        {
            SetLayersRecursive(child, layer);
        }
    }

    /// <summary>
    /// Checks whether the targeted renderer is enabled and rendering.
    /// </summary>
    /// <param name="renderer"></param>
    /// <returns></returns>
    public static bool IsRendering(this Renderer renderer)
    {
        return renderer.enabled && !renderer.forceRenderingOff;
    }

    /// <summary>
    /// Checks whether any renderer in the array are enabled and rendering.
    /// </summary>
    /// <param name="renderers"></param>
    /// <returns></returns>
    public static bool AreAnyRendering(this Renderer[] renderers)
    {
        foreach (var renderer in renderers)
        {
            if (renderer.IsRendering())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws all submeshes for this renderer.
    /// </summary>
    /// <param name="renderer"></param>
    /// <param name="commandBuffer"></param>
    /// <param name="passId"></param>
    public static void RenderPassForAllSubmeshes(this Renderer renderer, CommandBuffer commandBuffer, int passId)
    {
        // Only continue if visible
        if (!renderer.IsRendering()
            || !renderer.TryGetSharedMesh(out var mesh)) // Only continue if has a shared mesh
        {
            return;
        }

        // Material j draws submesh j. Surplus materials are skipped and null slots are left
        // undrawn.
        int submeshCount = mesh.subMeshCount;
        var materials = renderer.sharedMaterials;
        for (int j = 0, materialCount = materials.Length; j < materialCount; j++)
        {
            if (j >= submeshCount)
            {
                break; // More materials than submeshes
            }

            var material = materials[j];
            if (material == null)
            {
                continue;
            }

            commandBuffer.DrawRenderer(renderer, material, j, passId);
        }
    }

    /// <summary>
    /// Enables or disables a certain keyword for all sharedMaterials of the renderer.
    /// </summary>
    /// <param name="renderer"></param>
    /// <param name="keyword"></param>
    /// <param name="enabled"></param>
    public static void SetKeywordForAllMaterials(this Renderer renderer, string keyword, bool enabled)
    {
        var materials = renderer.sharedMaterials;
        if (materials == null)
        {
            return;
        }

        for (int i = 0; i < materials.Length; i++)
        {
            var material = materials[i];
            if (material == null)
            {
                continue;
            }

            material.SetKeyword(keyword, enabled);
        }
    }

    /// <summary>
    /// Enables or disables a keyword, and updates the fade property value to match.
    /// </summary>
    /// <param name="material"></param>
    /// <param name="keyword"></param>
    /// <param name="enabled"></param>
    public static void SetKeyword(this Material material, string keyword, bool enabled)
    {
        if (enabled)
        {
            material.EnableKeyword(keyword);
        }
        else
        {
            material.DisableKeyword(keyword);
        }

        // Keeps a float property named after the keyword at 1 or 0, matching the keyword state.
        material.SetFloat(keyword, enabled ? 1f : 0f);
    }

    /// <summary>
    /// Used to give the unity object a better name in the editor, not used in builds.
    /// </summary>
    /// <param name="unityObject"></param>
    /// <param name="name"></param>
    [Conditional("UNITY_EDITOR")]
    public static void EditorSetName(this Object unityObject, string name) => unityObject.name = name;

    /// <summary>
    /// Splits renderers that have a mesh index count exceeding or equal to <see cref="MaxIndexCount"/>.
    /// </summary>
    /// <param name="renderers"></param>
    /// <returns></returns>
    public static IEnumerator SplitHugeMeshes(this List<Renderer> renderers)
    {
        // Collects the kept renderers plus any new split renderers. It then replaces the input
        // list, so renderers without a mesh drop out.
        var split = ObjectPool.AcquireList<Renderer>(0);
        foreach (var renderer in renderers)
        {
            // Yielding the nested enumerator runs the split as a sub-coroutine, spreading chunk
            // creation across frames.
            yield return SplitHugeMesh(renderer, split);
        }

        renderers.Clear();
        renderers.AddRange(split);

        ObjectPool.Release(split);
    }

    /// <summary>
    /// Splits a single renderer if it contains a mesh with an index count exceeding or equal to <see cref="MaxIndexCount"/>.
    /// </summary>
    /// <param name="renderer"></param>
    /// <param name="renderers"></param>
    /// <returns></returns>
    public static IEnumerator SplitHugeMesh(Renderer renderer, List<Renderer> renderers)
    {
        if (!renderer.TryGetSharedMesh(out var mesh))
        {
            // Objects whose renderer has no mesh are destroyed, and they are not added to the
            // output list.
            Object.Destroy(renderer.gameObject);
            yield break;
        }

        renderers.Add(renderer);

        // Only submesh 0 is measured and split. Other submeshes are carried whole into every copy.
        uint indexCount = mesh.GetIndexCount(0);
        if (indexCount < MaxIndexCount)
        {
            yield break;
        }

        var topology = mesh.GetTopology(0);
        Indices.Clear();
        mesh.GetIndices(Indices, 0);

        // Captured before the loop, because the first chunk renames the original renderer to
        // "name[0]".
        string name = renderer.name;
        bool enabled = renderer.enabled;
        int splitCount = 0;

        // Split the indices into more meshes that are within the vertex limit until they are all contained and split into separate meshes
        for (int startIndex = 0; startIndex < indexCount;)
        {
            // Example: 70,000,000 indices give chunks [0, 30M), [30M, 60M) and [60M, 70M), named
            // name[0], name[1] and name[2].
            int endIndex = Math.Min(startIndex + MaxIndexCount, (int)indexCount);
            int count = endIndex - startIndex;

            // Each copy keeps the full vertex buffer. Only submesh 0's indices are replaced with
            // this chunk.
            var splitMesh = Object.Instantiate(mesh);
            splitMesh.SetIndices(Indices, startIndex, count, topology, 0);

            Renderer splitRenderer;
            MeshFilter filter;
            // The first chunk reuses the original renderer and object. Later chunks get sibling
            // objects with the same local transform and materials.
            if (startIndex == 0)
            {
                // Use the original renderer for the first half

                splitRenderer = renderer;
                filter = splitRenderer.GetComponent<MeshFilter>();
            }
            else
            {
                // Create a new renderer on a new object for the second half
                var go = new GameObject();
                var previous = renderer.transform;
                var splitTransform = go.transform;
                splitTransform.SetParent(previous.parent);
                splitTransform.localPosition = previous.localPosition;
                splitTransform.localRotation = previous.localRotation;
                splitTransform.localScale = previous.localScale;

                filter = go.AddComponent<MeshFilter>();
                splitRenderer = go.AddComponent<MeshRenderer>();
                // New parts match the original's visibility.
                splitRenderer.enabled = enabled;
                splitRenderer.sharedMaterials = renderer.sharedMaterials;
                renderers.Add(splitRenderer);
            }

            splitMesh.name = splitRenderer.name = $"{name}[{splitCount++}]";
            if (filter != null)
            {
                filter.sharedMesh = splitMesh;
            }
            else if (splitRenderer is SkinnedMeshRenderer skinned)
            {
                skinned.sharedMesh = splitMesh;
            }

            startIndex = endIndex;
            
            // Request a generation 0 garbage collection
            GC.Collect(0, GCCollectionMode.Optimized, false);
            
            // One chunk per frame, after a non-blocking gen 0 collection requested with the
            // Optimized mode.
            yield return null;
        }
    }

    /// <summary>
    /// Gets the existing component of this <see cref="GameObject"/> or creates a new one on this <see cref="gameObject"/>.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        if (gameObject.TryGetComponent(out T component))
        {
            return component;
        }

        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Gets the existing component of this <see cref="GameObject"/> or creates a new one on this <see cref="gameObject"/>.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="component"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T GetOrAddComponent<T>(this GameObject gameObject, ref T component) where T : Component
    {
        // The Component constraint makes this Unity's equality, so a destroyed component is looked
        // up or added again.
        if(component != null)
            return component;
        if (gameObject.TryGetComponent(out component))
        {
            return component;
        }

        return component = gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Adds mesh colliders to all renderers with a valid total bounding size using their existing mesh.
    /// </summary>
    /// <param name="renderers"></param>
    /// <param name="colliderToRenderer"></param>
    /// <param name="modelName">Name for the model in the editor.</param>
    /// <returns></returns>
    public static IEnumerator AddColliders(this Renderer[] renderers, Dictionary<Collider, Renderer> colliderToRenderer, string modelName)
    {
        var timer = SimpleTimer.Start();

        for (int i = 0; i < renderers.Length; i++)
        {
            var renderer = renderers[i];
            if (!renderer.TryGetSharedMesh(out var mesh))
            {
                continue;
            }

            // Use default name if empty
            if (string.IsNullOrEmpty(mesh.name))
            {
                // The shared mesh is renamed, so every renderer using it sees the new name.
                mesh.name = $"{modelName}.{renderer.name} [Mesh {i}]";
            }

            // Don't add a collider to an object with no area (i.e. scaled to zero on at least two axes)
            var extents = mesh.bounds.size;
            // Skips when at least two size axes are zero. Size (0, 0, 5) is skipped, while a flat
            // (0, 2, 5) still gets a collider.
            if (extents.x == 0 && (extents.y == 0 || extents.z == 0) || extents.y == 0 && extents.z == 0)
            {
                continue;
            }

            // Only have mesh collider for triangle or quad based meshes
            // If there are lines or points they should be colliderless
            bool hasLines = false;
            for (int j = 0; j < mesh.subMeshCount; j++)
            {
                var sub = mesh.GetSubMesh(j);
                var topology = sub.topology;
                // One submesh of lines or points leaves the whole renderer without a collider.
                if (topology != MeshTopology.Quads && topology != MeshTopology.Triangles)
                {
                    hasLines = true;
                    break;
                }
            }

            if (hasLines)
            {
                continue;
            }

            // Add the mesh collider and assign the original render mesh (bit faster not to re-calculate and is the same)
            var collider = renderer.gameObject.AddComponent<MeshCollider>();
            // Assigns the render mesh only when adding the MeshCollider left sharedMesh null.
            if (collider.sharedMesh == null)
            {
                collider.sharedMesh = mesh;
            }

            // A fresh collider is added each time, so the key is always new. A null dictionary
            // skips the mapping.
            colliderToRenderer?.Add(collider, renderer);

            // Time slicing: after the timer passes 1 it waits a frame and restarts, so many
            // renderers do not stall one frame.
            if (timer.ElapsedTime > 1)
            {
                yield return null;
                timer.Start();
            }
        }
    }

    /// <summary>
    /// Attempts to get the shared meshes of MeshFilter and SkinnedMeshRenderer components.
    /// </summary>
    /// <param name="component"></param>
    /// <param name="sharedMesh"></param>
    /// <returns></returns>
    public static bool TryGetSharedMesh(this Component component, out Mesh sharedMesh)
    {
        // A MeshFilter wins over a SkinnedMeshRenderer. Either way, a null mesh returns false.
        if (component.TryGetComponent(out MeshFilter filter))
        {
            sharedMesh = filter.sharedMesh;
            return sharedMesh != null;
        }

        // The type test avoids a component lookup when the component itself is the skinned
        // renderer.
        if (component is SkinnedMeshRenderer skinnedMesh || component.TryGetComponent(out skinnedMesh))
        {
            sharedMesh = skinnedMesh.sharedMesh;
            return sharedMesh != null;
        }

        sharedMesh = null;
        return false;
    }

    /// <summary>
    /// Returns the current value's text.
    /// </summary>
    /// <param name="dropdown"></param>
    /// <param name="fallbackValue"></param>
    /// <returns></returns>
    public static string GetValueText(this TMP_Dropdown dropdown, string fallbackValue = "")
    {
        int value = dropdown.value;
        // The value can be out of range, for example 0 on a dropdown with no options.
        if (value < 0 || value >= dropdown.options.Count)
        {
            return fallbackValue;
        }

        return dropdown.options[value].text;
    }

    /// <summary>
    /// Sets the value of this drop down to the value with the matching text.
    /// </summary>
    /// <param name="dropdown"></param>
    /// <param name="text"></param>
    /// <param name="fallback"></param>
    public static bool SetValueText(this TMP_Dropdown dropdown, string text, int fallback = 0)
    {
        if (text != null)
        {
            for (int i = 0; i < dropdown.options.Count; i++)
            {
                // Current-culture, case-insensitive matching. The first match wins, and assigning
                // value raises onValueChanged.
                if (dropdown.options[i].text.Equals(text, StringComparison.CurrentCultureIgnoreCase))
                {
                    dropdown.value = i;
                    return true;
                }
            }
        }

        // A negative fallback turns "not found" into an exception. Null text also reaches this
        // point.
        if (fallback < 0)
        {
            throw new ArgumentException($"Unable to find '{text}' in dropdown '{dropdown.name}'");
        }

        dropdown.value = fallback;
        return false;
    }

    /// <summary>
    /// Creates a temporary reference to the passed action that is called and cleared.
    /// </summary>
    /// <param name="action"></param>
    public static void InvokeAndClear(ref Action action)
    {
        var call = action;
        // Cleared before invoking, so the callback can assign the field anew without having that
        // wiped. Re-entry also finds nothing left to run.
        action = null;
        call?.Invoke();
    }

    /// <summary>
    /// Creates a temporary reference to the passed action that is called and cleared.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="parameter"></param>
    public static void InvokeAndClear<T>(ref Action<T> action, T parameter)
    {
        var call = action;
        action = null;
        call?.Invoke(parameter);
    }

    /// <summary>
    /// Helper handle that checks for null and/or destroyed objects. The warning can be disabled for non unity objects.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="warnNonUnityObject"></param>
    /// <returns></returns>
    public static bool IsNullOrDestroyed(this object obj, bool warnNonUnityObject = true)
    {
        // Reference check on object. A destroyed Unity object is not null here.
        if (obj == null)
        {
            return true;
        }

        if (obj is UnityEngine.Object unityObject)
        {
            // Unity's overloaded equality reports destroyed objects as null.
            return unityObject == null;
        }

        if (warnNonUnityObject)
        {
            UnityEngine.Debug.LogWarning($"{nameof(IsNullOrDestroyed)} was called on something that isn't a {nameof(UnityEngine)}.{nameof(UnityEngine.Object)}: {obj.GetType().FullName} - {obj}");
        }

        // Non-Unity objects are never reported as null or destroyed past this point.
        return false;
    }

    /// <summary>
    /// Helper handle to check for null and/or destroyed objects. And throws an exception if it is.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="name"></param>
    [Conditional("UNITY_ASSERTIONS")]
    public static void AssertNotNullOrDestroyed(object obj, string name)
    {
        // Call obj.IsNullOrDestroyed instead of just obj == null, because it can be destroyed as well as null.
        // As the reference exists, but the object that it references is destroyed.
        bool isNull = obj.IsNullOrDestroyed(false);
        // Conditional removes the call in builds without UNITY_ASSERTIONS.
        if (!isNull)
        {
            return;
        }

        // Plain object comparison separates a true null from a destroyed Unity object.
        string objNull = obj == null ? "null" : "destroyed";
        throw new NullReferenceException($"'{name}' is {objNull}");
    }

    #region Collections

    /// <summary>
    /// Disposes all items in the collection and clears the collection.
    /// </summary>
    /// <param name="collection"></param>
    /// <typeparam name="T"></typeparam>
    public static void DisposeAllAndClear<T>(this ICollection<T> collection) where T : IDisposable
    {
        foreach (var item in collection)
        {
            // Null entries are skipped but still removed by Clear.
            if (item == null)
            {
                continue;
            }

            item.Dispose();
        }

        collection.Clear();
    }

    /// <summary>
    /// Destroys all items in the collection and clears the collection.
    /// </summary>
    /// <param name="collection"></param>
    /// <typeparam name="T"></typeparam>
    public static void DestroyAllAndClear<T>(this ICollection<T> collection)
    {
        foreach (var item in collection)
        {
            if (item == null)
            {
                continue;
            }

            // Components are tested before UnityEngine.Object, so they take down their whole game
            // object. Unity equality skips ones already destroyed.
            if (item is Component component)
            {
                if (component != null)
                {
                    // Destroy game object rather than component, as attached scripts are more likely to be held by reference
                    UnityEngine.Object.Destroy(component.gameObject);
                }

                continue;
            }

            if (item is IComponent icomponent)
            {
                UnityEngine.Object.Destroy(icomponent.gameObject);
                continue;
            }

            if (item is UnityEngine.Object unityObject)
            {
                UnityEngine.Object.Destroy(unityObject);
            }
        }

        collection.Clear();
    }

    #endregion

    /// <summary>
    /// Helper that checks whether the current component is missing or not.
    /// <para/>
    /// If missing, updates current component with a component from the parents or children.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="component"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns>Provided component or a new component.</returns>
    public static T FindMissingComponent<T>(this GameObject gameObject, T component) where T : Component
    {
        FindMissingComponent(gameObject, ref component);

        return component;
    }

    /// <summary>
    /// Helper that checks whether the current component is missing or not.
    /// <para/>
    /// If missing, updates current component with a component from the parents or children.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="component"></param>
    /// <typeparam name="T"></typeparam>
    public static void FindMissingComponent<T>(this GameObject gameObject, ref T component) where T : Component
    {
        if (component != null)
        {
            return;
        }

        // GetComponentInParent checks the object itself first, then its ancestors. Children are
        // searched only when that fails.
        component = gameObject.GetComponentInParent<T>();
        if (component != null)
        {
            return;
        }

        component = gameObject.GetComponentInChildren<T>();
    }

    #endregion

    #region Unity UI

    /// <summary>
    /// Changes the value of the toggle.
    /// </summary>
    /// <param name="toggle"></param>
    /// <param name="isOn"></param>
    /// <remarks>Use <see cref="SetIsOnForceNotify"/> to force notify.</remarks>
    public static void SetIsOn(this Toggle toggle, bool isOn)
    {
        toggle.isOn = isOn;
    }

    /// <summary>
    /// Sets the toggle's is on value to the mixed value, or the default value if mixed.
    /// </summary>
    /// <param name="toggle"></param>
    /// <param name="isOn"></param>
    public static void TrySetIsOn(this Toggle toggle, MixedValue<bool> isOn)
    {
        toggle.isOn = isOn.ValueOrDefault();
    }

    /// <summary>
    /// Changes the value of the toggle with the option to notify or not.
    /// </summary>
    /// <param name="toggle"></param>
    /// <param name="isOn"></param>
    /// <param name="notify"></param>
    public static void SetIsOn(this Toggle toggle, bool isOn, bool notify)
    {
        // A null toggle is ignored here, unlike the other toggle helpers.
        if (toggle == null)
        {
            return;
        }

        if (notify)
        {
            toggle.isOn = isOn;
        }
        else
        {
            toggle.SetIsOnWithoutNotify(isOn);
        }
    }

    /// <summary>
    /// Changes the value of the toggle and forces notify event to be invoked last.
    /// </summary>
    /// <param name="toggle"></param>
    /// <param name="isOn"></param>
    /// <remarks>Use <see cref="SetIsOn(Toggle,bool,bool)"/> to allow conditional notify.</remarks>
    public static void SetIsOnForceNotify(this Toggle toggle, bool isOn)
    {
        // The setters skip notification when the value is unchanged. This invokes listeners even
        // then, after the value is stored.
        toggle.SetIsOnWithoutNotify(isOn);
        toggle.onValueChanged.Invoke(isOn);
    }

    /// <summary>
    /// Changes the minimum value of the slider.
    /// </summary>
    /// <param name="slider"></param>
    /// <param name="min"></param>
    /// <remarks>Use <see cref="SetValueForceNotify"/> to force notify.</remarks>
    public static void SetMin(this Slider slider, float min)
    {
        slider.minValue = min;
    }

    /// <summary>
    /// Changes the maximum value of the slider.
    /// </summary>
    /// <param name="slider"></param>
    /// <param name="max"></param>
    /// <remarks>Use <see cref="SetValueForceNotify"/> to force notify.</remarks>
    public static void SetMax(this Slider slider, float max)
    {
        slider.maxValue = max;
    }

    /// <summary>
    /// Changes the value of the slider.
    /// </summary>
    /// <param name="slider"></param>
    /// <param name="value"></param>
    /// <remarks>Use <see cref="SetValueForceNotify"/> to force notify.</remarks>
    public static void SetValue(this Slider slider, float value)
    {
        slider.value = value;
    }

    /// <summary>
    /// Changes the value of the slider and forces notify event to be invoked last.
    /// </summary>
    /// <param name="slider"></param>
    /// <param name="value"></param>
    public static void SetValueForceNotify(this Slider slider, float value)
    {
        // Listeners always fire, even when the value is unchanged.
        slider.SetValueWithoutNotify(value);
        slider.onValueChanged.Invoke(value);
    }

    /// <summary>
    /// Shorthand for set text.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="text"></param>
    /// <remarks>Use <see cref="SetTextForceNotify"/> to force notify.</remarks>
    public static void SetText(this TMP_InputField input, string text) => input.text = text;
    /// <summary>
    /// Sets the text of the input field to the mixed value's text.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="mixed"></param>
    public static void TrySetText(this TMP_InputField input, MixedValue<string> mixed) => input.text = mixed.ToString();
    /// <summary>
    /// Attempts to set the value of the units input field to the mixed value if the value is clean, otherwise sets to NaN.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="mixed"></param>
    public static void SetMetres(this Units_InputField input, MixedValue<double> mixed) => input.metres = mixed.ValueOrNaN();
    /// <summary>
    /// Shorthand to set the text to the words filter's value.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="text"></param>
    public static void SetText(this TMP_InputField input, WordFilter text) => input.text = text.Filter;

    /// <summary>
    /// Changes the value of the input and forces notify event to be invoked last.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="text"></param>
    public static void SetTextForceNotify(this TMP_InputField input, string text)
    {
        // Listeners always fire, even when the text is unchanged.
        input.SetTextWithoutNotify(text);
        input.onValueChanged.Invoke(text);
    }

    /// <summary>
    /// Updates the drop down options, clearing if empty or trimming excess options.
    /// </summary>
    /// <param name="dropdown"></param>
    /// <param name="options"></param>
    public static void SetOptions(this TMP_Dropdown dropdown, IReadOnlyList<string> options)
    {
        if (options.IsNullOrEmpty())
        {
            dropdown.ClearOptions();
            return;
        }

        // Existing OptionData objects are reused and renamed. Only the difference is added or
        // removed.
        var list = dropdown.options;
        int min = System.Math.Min(list.Count, options.Count);
        for (int i = 0; i < min; i++)
        {
            list[i].text = options[i];
        }

        if (list.Count > min)
        {
            list.RemoveRange(min, list.Count - min);
        }
        else
        {
            for (int i = min; i < options.Count; i++)
            {
                list.Add(new TMP_Dropdown.OptionData(options[i]));
            }
        }

        // Updates the caption. The selected index is not changed.
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Stops the existing coroutine, and starts a new one.
    /// </summary>
    /// <param name="coroutines"></param>
    /// <param name="existing"></param>
    /// <param name="coroutine"></param>
    public static void StartUniqueCoroutine(this ICoroutineRunner coroutines, ref Coroutine existing, IEnumerator coroutine)
    {
        // Stopping first leaves at most one coroutine tracked by this field.
        if (existing != null)
        {
            coroutines.StopCoroutine(existing);
        }

        existing = coroutines.StartCoroutine(coroutine);
    }

    /// <summary>
    /// Stops the coroutine and sets its reference to null.
    /// </summary>
    /// <param name="coroutines"></param>
    /// <param name="coroutine"></param>
    public static void StopCoroutine(this ICoroutineRunner coroutines, ref Coroutine coroutine)
    {
        if (coroutine == null)
        {
            return;
        }

        coroutines.StopCoroutine(coroutine);
        coroutine = null;
    }

    #endregion

    #region adhoc-utils

    /// <summary>
    /// Appends the item to the array.
    /// </summary>
    /// <param name="array"></param>
    /// <param name="item"></param>
    /// <typeparam name="T"></typeparam>
    public static void Add<T>(ref T[] array, T item)
    {
        // ref is needed because Resize swaps in a new array. Each append copies the whole array.
        int length = array.Length;
        Array.Resize(ref array, length + 1);
        array[length] = item;
    }

    /// <summary>
    /// Retrieves the internal array of the list.
    /// <para/>
    /// Warning: Use with care. Does not set internal array's length, could cause array index out of bounds errors.
    /// </summary>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T[] GetInternalArray<T>(this List<T> list)
    {
        // One cached FieldInfo serves every T. Alternating element types repeat the reflection
        // lookup.
        if (_listItemsField == null || _listItemsField.DeclaringType != typeof(List<T>))
        {
            // Relies on the private field name "_items". If the runtime names it otherwise,
            // GetField returns null and GetValue throws.
            _listItemsField = typeof(List<T>).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        // The array length is the list's capacity. Slots at or past Count hold stale or default
        // values.
        return (T[])_listItemsField.GetValue(list);
    }

    private static FieldInfo _listItemsField;

    /// <summary>
    /// Escapes the file path with double backslashes for local file path.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string EscapePath(this string path)
    {
        // "C:\a" becomes "C:\\a". Null passes through.
        return path?.Replace(@"\", @"\\");
    }

    /// <summary>
    /// Validates the file path by removing illegal path characters.
    /// </summary>
    /// <param name="directory"></param>
    /// <param name="file"></param>
    /// <param name="createDirectory"></param>
    /// <returns></returns>
    public static string ValidateFilePath(ref string directory, ref string file, bool createDirectory = true)
    {
        directory = ValidateDirectory(directory, createDirectory);
        file = ValidateFile(file);
        return Path.Combine(directory, file);
    }

    /// <summary>
    /// Validates the file name by removing illegal characters.
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    public static string ValidateFile(this string file)
    {
        // Each invalid character becomes "_". "a::b" becomes "a__b", and which characters count
        // depends on the platform.
        file = string.Join("_", file.Split(Path.GetInvalidFileNameChars()));
        return file;
    }

    /// <summary>
    /// Validates the directory by removing illegal file path characters.
    /// </summary>
    /// <param name="directory"></param>
    /// <param name="createDirectory"></param>
    /// <returns></returns>
    public static string ValidateDirectory(this string directory, bool createDirectory = true)
    {
        // Invalid path characters exclude separators, so the folder structure is kept.
        // CreateDirectory does nothing if the folder exists.
        directory = string.Join("_", directory.Split(Path.GetInvalidPathChars()));
        if (createDirectory)
        {
            Directory.CreateDirectory(directory);
        }

        return directory;
    }

    /// <summary>
    /// Enables the raycasts for the caret and selectable on the input.
    /// <para/>
    /// Useful for text editors.
    /// </summary>
    /// <param name="input"></param>
    public static void EnableAndSelectInput(this TMP_InputField input)
    {
        // Both raycast targets are re-enabled so pointer clicks reach the field again.
        var caret = input.GetComponentInChildren<TMP_SelectionCaret>();
        if (caret != null)
        {
            caret.raycastTarget = true;
        }

        if (input.targetGraphic != null)
        {
            input.targetGraphic.raycastTarget = true;
        }

        input.Select();
    }

    /// <summary>
    /// Disables the raycasts for the caret and selectable on the input.
    /// <para/>
    /// Useful for text editors.
    /// </summary>
    /// <param name="input"></param>
    public static void DisableInput(this TMP_InputField input)
    {
        var caret = input.GetComponentInChildren<TMP_SelectionCaret>();
        if (caret != null)
        {
            caret.raycastTarget = false;
        }

        if (input.targetGraphic != null)
        {
            input.targetGraphic.raycastTarget = false;
        }

        input.DeactivateInputField();
    }

    /// <summary>
    /// Adds options determined by the provided labels.
    /// </summary>
    /// <param name="dropdown"></param>
    /// <param name="options"></param>
    public static void AddOptions(this TMP_Dropdown dropdown, string[] options)
    {
        // Appends to any existing options. Call ClearOptions first to replace them.
        for (int i = 0; i < options.Length; i++)
        {
            dropdown.options.Add(new TMP_Dropdown.OptionData(options[i]));
        }

        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Appends " ([0-9]+)" to the name, or increments the appended number by 1.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string AppendOrIncrementVersion(this string name) {
        int version = 0;
        // Matches optional whitespace and "(digits)" at the very end, where the digits may be
        // empty.
        var match = new Regex(@"\s*\((?<value>\d*)\)\Z", RegexOptions.IgnoreCase | RegexOptions.Compiled).Match(name);
        if (match.Success)
        {
            name = name.Substring(0, match.Index);
            string valueString = match.Groups?["value"]?.Value;
            if (!string.IsNullOrEmpty(valueString))
            {
                // A failed parse, such as a number too large for int, leaves 0, so numbering
                // restarts at 1.
                int.TryParse(valueString, out version);
            }
        }

        // "Model" becomes "Model (001)", "Model (007)" becomes "Model (008)", and 1000 prints as
        // "(1000)".
        return $"{name} ({++version:000})";
    }

    /// <summary>
    /// Increments the name value to ensure no other name exists.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="nameExists"></param>
    /// <returns></returns>
    public static string AppendOrIncrementVersion(this string name, Func<string, bool> nameExists)
    {
        string updatedName = name;
        // The name is always changed at least once, even if the original is free. The loop ends
        // only when nameExists returns false.
        do
        {
            updatedName = updatedName.AppendOrIncrementVersion();
        }
        while (nameExists.Invoke(updatedName));

        return updatedName;
    }

    /// <summary>
    /// Returns the <see cref="UnityEngine.EventSystems.PointerEventData.used"/> event handler of the required type if not used, otherwise null.
    /// </summary>
    /// <param name="pointer"></param>
    /// <param name="currentHandler"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T TryGetFallbackEventHandler<T>(this UnityEngine.EventSystems.PointerEventData pointer, Transform currentHandler) where T : class
    {
        // Yield to other event handlers after search, for cases such as clicking on a basket item if contents moved underneath
        if (!pointer.used)
        {
            // Starts from the parent, so the current handler's own object is not returned. The
            // parent itself is checked first.
            return currentHandler.parent.GetComponentInParent<T>();
        }

        return null;
    }

    /// <summary>
    /// Converts the render texture to a texture 2d using the provided format.
    /// </summary>
    /// <param name="render"></param>
    /// <param name="format"></param>
    /// <param name="apply"></param>
    /// <returns></returns>
    public static Texture2D ToTexture2D(this RenderTexture render, TextureFormat format = TextureFormat.RGBA32, bool apply = false)
    {
        var texture = new Texture2D(render.width, render.height, format, false);
        
        // ReadPixels reads from the active render texture. It is swapped in and the previous
        // target restored.
        var original = RenderTexture.active;
        RenderTexture.active = render;
        texture.ReadPixels(new Rect(0, 0, render.width, render.height), 0, 0);
        RenderTexture.active = original;
        
        // ReadPixels fills only the CPU copy. Apply uploads it, otherwise the GPU texture keeps
        // its old contents. The caller owns the returned texture.
        if (apply)
        {
            texture.Apply();
        }

        return texture;
    }

    /// <summary>
    /// Helper to call <see cref="Object.DestroyImmediate(Object)"/>.
    /// </summary>
    /// <param name="obj"></param>
    public static void Destroy(this UnityEngine.Object obj) => UnityEngine.Object.DestroyImmediate(obj);

    #endregion
}

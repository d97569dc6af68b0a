/*
 * Keeps one project object's visualisation data in four textures: a mode texture taken from the
 * object's render flags, and scale, vector and colour textures created here at the same size and
 * bound to all of its renderers' materials. Callers write into the exposed NativeArrays and set
 * the matching Changes flag. Per-task CvsSettings are kept by task id. Each cycle, tasks are
 * marked through GetOrCreateAndMarkSettings or TryMarkTask. Apply then disposes and drops any task
 * left unmarked, sets up and applies the rest, and uploads only the textures whose flag was
 * raised.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Collections.NativeArrayOptions;
using static Unity.Mathematics.half;
using static UnityEngine.HideFlags;
using static UnityEngine.TextureFormat;
using static UnityEngine.TextureWrapMode;

public class BimCvsPrefs : IBimCvsPrefs
{
	public EventfulValue<bool> IsEditing { get; } = new(false);

	/// <summary>
	/// Read from LocalPrefs under the property's own name, with true passed as the second argument.
	/// The other two values start fresh each time.
	/// </summary>
	public EventfulValue<bool> EnableVisualisation { get; } = LocalPrefs.Bool.Get(nameof(EnableVisualisation), true);

	public EventfulValue<bool> ToggleInteractable { get; } = new(true);
}

public class BimCvsSettings : IDisposable
{
	public readonly IProjectObject Bim;
	/// <summary>
	/// Buffer owned by the render flags, not by this class, so Dispose leaves it alone.
	/// </summary>
	public NativeArray<byte> ModeData;
	/// <summary>
	/// Views straight into the textures' CPU memory, so writes change the texture data without a
	/// copy. The GPU only sees them once the matching flag is set and Apply runs.
	/// </summary>
	public NativeArray<half> ScaleData;
	public NativeArray<Color32> VectorData;
	public NativeArray<Color32> ColorData;

	/// <summary>
	/// Dirty flags read and cleared by ApplyTextureChanges. Writers must set them or their edits
	/// are never uploaded.
	/// </summary>
	public bool ModeChanges;
	public bool ScaleChanges;
	public bool VectorChanges;
	public bool ColorChanges;

	readonly Texture2D TextureMode;
	readonly Texture2D TextureScale;
	readonly Texture2D TextureVector;
	readonly Texture2D TextureColor;

	/// <summary>
	/// Only the mode texture is checked, because it is the one this class does not create and
	/// cannot vouch for.
	/// </summary>
	public bool IsModeValid => !Bim.IsNullOrDestroyed() && TextureMode != null;

	public static bool TryCreateFor(IProjectObject bim, out BimCvsSettings settings)
	{
		// Refuses any object without usable render flags: null, the shared Dummy instance, zero
		// instances, or no texture. Without the texture the constructor would have no size to
		// copy.
		if (bim.SubObjectRenderFlags == null || bim.SubObjectRenderFlags == SubObjectRenderFlags.Dummy || bim.SubObjectRenderFlags.InstanceCount == 0 || bim.SubObjectRenderFlags.Texture == null)
		{
			settings = null;
			return false;
		}
		else
		{
			settings = new(bim);
			return true;
		}
	}

	/// <summary>
	/// Keyed by CvsTask.TaskId. Each entry is disposed before it is replaced or removed.
	/// </summary>
	readonly Dictionary<int, CvsSettings> TaskToSettings = new();

	private BimCvsSettings(IProjectObject bim)
	{
		Bim = bim;
		TextureMode = bim.SubObjectRenderFlags.Texture;
		var textureWidth = TextureMode.width;
		var textureHeight = TextureMode.height;
		ModeData = bim.SubObjectRenderFlags.TextureData;

		// No mipmaps and linear data, so each raw buffer has exactly width×height elements, e.g.
		// 256×4 gives 1024 halves or Color32s. Point filtering with clamping keeps every texel
		// read unblended.
		TextureScale = new(textureWidth, textureHeight, RHalf, false, true) { wrapMode = Clamp, filterMode = FilterMode.Point, hideFlags = HideAndDontSave };
		TextureVector = new(textureWidth, textureHeight, RGBA32, false, true) { wrapMode = Clamp, filterMode = FilterMode.Point, hideFlags = HideAndDontSave };
		TextureColor = new(textureWidth, textureHeight, RGBA32, false, true) { wrapMode = Clamp, filterMode = FilterMode.Point, hideFlags = HideAndDontSave };

		ScaleData = TextureScale.GetRawTextureData<half>();
		VectorData = TextureVector.GetRawTextureData<Color32>();
		ColorData = TextureColor.GetRawTextureData<Color32>();

		// Binds the new textures right away, so materials never sample unset slots.
		ApplyToMaterials();
	}

	public void Dispose()
	{
		// Destroys only the three textures created in the constructor; TextureMode belongs to the
		// render flags.
		foreach (var settings in TaskToSettings.Values) settings.Dispose();
		UnityEngine.Object.Destroy(TextureScale);
		UnityEngine.Object.Destroy(TextureVector);
		UnityEngine.Object.Destroy(TextureColor);
	}

	public void ApplyToMaterials()
	{
		foreach (var renderer in Bim.Renderers)
		{
			if (renderer == null) continue;
			foreach (var material in renderer.sharedMaterials)
			{
				if (material == null) continue;
				ApplyToMaterial(material);
			}
		}
	}

	public void ApplyToMaterial(Material material)
	{
		// These property names must match what the materials' shader samples.
		material.SetTexture("_cvsScale", TextureScale);
		material.SetTexture("_cvsVector", TextureVector);
		material.SetTexture("_cvsColour", TextureColor);
	}

	public void Reset()
	{
		ModeChanges = false; ScaleChanges = false; VectorChanges = false; ColorChanges = false;
		foreach (var settings in TaskToSettings.Values) settings.Reset();
	}

	public bool TryUpdateTask(BimLinkVisualisationSetData data)
	{
		// Missing ids return false rather than creating an entry; creation only happens through
		// GetOrCreateAndMarkSettings.
		if (!TaskToSettings.TryGetValue(data.TaskId, out var settings)) return false; //Why bother trying to update something we don't have?
		var isMarked = settings.IsMarked;
		settings.Dispose();
		// Rebuilds the entry from the old task plus the new data. The old mark is carried over so
		// the next Apply does not discard it.
		TaskToSettings[data.TaskId] = settings = new(new(settings.CvsTask.Task, data), this);
		if (isMarked) settings.Mark();
		return true;
	}

	public bool TryRemoveTask(int uniqueId)
	{
		if (!TaskToSettings.TryGetValue(uniqueId, out var settings)) return false;
		settings.Dispose();
		TaskToSettings.Remove(uniqueId);
		return true;
	}

	public bool TryResetTask(int uniqueId)
	{
		if (!TaskToSettings.TryGetValue(uniqueId, out var settings)) return false;
		settings.Reset();
		return true;
	}

	public bool TryMarkTask(int taskId, HashSet<int> currentInstanceIds, bool regatherLinks)
	{
		if (!TaskToSettings.TryGetValue(taskId, out var settings)) return false;
		settings.Mark(currentInstanceIds, regatherLinks);
		return true;
	}

	public CvsSettings GetOrCreateAndMarkSettings(CvsTask task, HashSet<int> currentInstanceIds, bool regatherLinks)
	{
		// Creates the entry on first use. Either way it is marked, so it survives the next Apply.
		if (!TaskToSettings.TryGetValue(task.TaskId, out var settings)) TaskToSettings[task.TaskId] = settings = new(task, this);
		settings.Mark(currentInstanceIds, regatherLinks);
		return settings;
	}

	public void Apply(DateTime dateTime, out bool isTransparent)
	{
		using PooledList<int> removals = PooledList<int>.Acquire(0);
		// Removals are collected first and deleted afterwards, because removing from a Dictionary
		// while enumerating it throws.
		foreach (var settings in TaskToSettings.Values)
		{
			if (!settings.IsMarked)
			{
				removals.Add(settings.CvsTask.TaskId);
				settings.Dispose();
			}
		}
		foreach (var removal in removals) TaskToSettings.Remove(removal);

		// Starts false; any applied task may switch it on through the ref parameter.
		isTransparent = false;

		foreach (var settings in TaskToSettings.Values)
		{
			if (!settings.IsMarked) continue;
			// Setup is deferred to the first Apply that finds the task still marked.
			if (!settings.IsSetup) settings.Setup();
			settings.Apply(dateTime, ref isTransparent);
		}

		ApplyTextureChanges(ref ModeChanges, TextureMode);
		ApplyTextureChanges(ref ScaleChanges, TextureScale);
		ApplyTextureChanges(ref VectorChanges, TextureVector);
		ApplyTextureChanges(ref ColorChanges, TextureColor);
	}

	private void ApplyTextureChanges(ref bool changes, Texture2D texture)
	{
		if (!changes) return;
		// No mip update, and the CPU copy is kept readable so the NativeArrays stay valid for
		// later writes.
		texture.Apply(false, false);
		changes = false;
	}
}

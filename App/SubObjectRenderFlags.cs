/*
 * Stores per-instance render flag bits in an R8 texture, one byte per texel, which a material
 * samples as _RenderFlags, and keeps a separate CPU-side pick mask. Instance ids map row by row
 * onto texels, and InstanceIdToUv and UvToInstanceId convert between ids and texel-centre UVs.
 * Flag edits write TextureData directly and register ApplyTexture with DelayCall.AddUnique instead
 * of uploading at once. Only Hide and UnHide change both the texture and the pick mask.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public sealed class SubObjectRenderFlags
{
	public const byte Visible = 0b_0000_0001;
	public const byte Dither = 0b_0000_0010;
	public const byte Selected = 0b_0000_0100;
	public const byte SubSelected = 0b_0000_1000;

	/// <summary>
	/// Used only for Dummy: it has no texture, zero instances and an empty mask, so every flag
	/// method returns early and IsInstancePickable is true for any non-negative id.
	/// </summary>
	private SubObjectRenderFlags() { InstancePickMask = Array.Empty<bool>(); }

	public SubObjectRenderFlags(int instanceCount)
	{
		if (instanceCount <= 0)
			throw new ArgumentException("instanceCount must be greater than zero.");

		InstanceCount = instanceCount;
		InstancePickMask = new bool[instanceCount];
		SetInstancePickMask(true);

		//We need to prevent edge wrap around
		int instancesInSquare = Mathf.CeilToInt(Mathf.Sqrt(instanceCount));
		// Example: 10 instances give ceil(sqrt 10)=4, so width 4 and height ceil(10/4)=3, a 4x3
		// texture with two spare texels; 128*128 gives 128x128.
		TextureWidth = Mathf.NextPowerOfTwo(instancesInSquare);
		TextureHeight = Mathf.CeilToInt(instanceCount / (float)TextureWidth);

		// The final true asks for linear data, so bytes are read without colour conversion, and
		// point filtering with clamping stops a sample from blending in neighbouring or
		// opposite-edge texels.
		Texture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.R8, false, true);
		Texture.wrapMode = TextureWrapMode.Clamp;
		Texture.filterMode = FilterMode.Point;
		Texture.hideFlags = HideFlags.HideAndDontSave;
		TextureData = Texture.GetRawTextureData<byte>();
		// Fills every texel, spare ones included, with Visible; later flag edits touch only the
		// first InstanceCount bytes.
		SetAllTextureData(Visible);
	}

	public static readonly SubObjectRenderFlags Dummy = new SubObjectRenderFlags();
	public readonly Texture2D Texture;
	public int InstanceCount { get; }

	private readonly int TextureWidth;
	private readonly int TextureHeight;
	private readonly bool[] InstancePickMask;

	public NativeArray<byte> TextureData;

	public void Destroy()
	{
		UnityEngine.Object.Destroy(Texture);
	}

	public void ApplyImmediately()
	{
		// Uploads now only if an upload was still pending, and removing it stops the deferred call
		// from uploading again.
		if (DelayCall.UniqueCalls.Remove(ApplyTexture))
			ApplyTexture();
	}

	private void ApplyTexture()
	{
		if (Texture != null)
			Texture.Apply(false, false);
	}

	public Vector2 InstanceIdToUv(int instanceId)
	{
		return InstanceIdToUv(instanceId, TextureWidth, TextureHeight);
	}
	/// <summary>
	/// Returns the UV of the texel centre. Example: id 5 in a 4x3 texture gives u=(1+0.5)/4=0.375
	/// and v=(1+0.5)/3=0.5.
	/// </summary>
	public static Vector2 InstanceIdToUv(int instanceId, float textureWidth, float textureHeight)
	{
		var u = ((instanceId % textureWidth) + 0.5f) / textureWidth;
		var v = (Mathf.Floor(instanceId / textureWidth) + 0.5f) / textureHeight;
		return new Vector2(u, v);
	}

	public int UvToInstanceId(Vector2 uv)
	{
		return UvToInstanceId(uv, TextureWidth, TextureHeight);
	}

	public static int UvToInstanceId(Vector2 uv, float textureWidth, float textureHeight)
	{
		// Inverts InstanceIdToUv: uv (0.375, 0.5) in 4x3 gives y=(1.5-0.5)*4=4 and x=1.5-0.5=1,
		// which rounds to id 5.
		var y = (uv.y * textureHeight - 0.5f) * textureWidth;
		var x = uv.x * textureWidth - 0.5f;
		return (int)Math.Round(y + x, MidpointRounding.AwayFromZero);
	}

	public void ApplyToMaterial(Material material)
	{
		material.SetKeyword("_MASKING", true);
		material.SetTexture("_RenderFlags", Texture);
	}


	public bool IsInstancePickable(int instanceID)
	{
		// Ids beyond the mask count as pickable.
		return instanceID >= InstancePickMask.Length || InstancePickMask[instanceID];
	}

	public void UnHide()
	{
		AddFlag(Visible);
		SetInstancePickMask(true);
	}

	public void Hide()
	{
		RemoveFlag(Visible);
		SetInstancePickMask(false);
	}

	public void EnableDither()
	{
		// Dithering replaces visibility, and DisableDither clears only Dither, so Visible stays
		// off until UnHide or AddFlag(Visible).
		RemoveFlag(Visible);
		AddFlag(Dither);
	}

	public void DisableDither()
	{
		RemoveFlag(Dither);
	}

	private void SetInstancePickMask(bool value)
	{
		for (int i = 0; i < InstancePickMask.Length; i++)
		{
			InstancePickMask[i] = value;
		}
	}

	public void SetInstancePickMask(IReadOnlyList<int> instances, bool value)
	{
		// Resets every entry to the opposite value first, so afterwards only the listed instances
		// hold value.
		SetInstancePickMask(!value);
		UpdateInstancePickMask(instances, value);
	}

	public void UpdateInstancePickMask(IReadOnlyList<int> instances, bool value)
	{
		for (int i = 0; i < instances.Count; i++)
		{
			InstancePickMask[instances[i]] = value;
		}
	}

	private void SetAllTextureData(byte value)
	{
		if (Texture == null)
			return;

		for (int i = 0; i < TextureData.Length; i++)
		{
			TextureData[i] = value;
		}
		ApplyTexture();
	}

	public void SetFlag(byte flag, bool on)
	{
		if (on)
			AddFlag(flag);
		else
			RemoveFlag(flag);
	}

	public void SetFlag(IReadOnlyList<int> instances, byte flag, bool on)
	{
		// Exclusive set: with on, only the listed instances end up with the flag; with off, every
		// instance except the listed ones has it. UpdateFlag changes the listed ones only.
		if (on)
		{
			RemoveFlag(flag);
			AddFlag(instances, flag);
		}
		else
		{
			AddFlag(flag);
			RemoveFlag(instances, flag);
		}
	}

	public void UpdateFlag(IReadOnlyList<int> instances, byte flag, bool on)
	{
		if (on)
			AddFlag(instances, flag);
		else
			RemoveFlag(instances, flag);
	}

	public void AddFlag(byte flag)
	{
		if (InstanceCount == 0 || Texture == null)
			return;
		for (int i = InstanceCount - 1; i >= 0; i--)
		{
			TextureData[i] |= flag;
		}
		DelayCall.AddUnique(ApplyTexture);
	}
	public void RemoveFlag(byte flag)
	{
		if (InstanceCount == 0 || Texture == null)
			return;
		// Inverting turns the flag into a clearing mask: Dither 0b0000_0010 becomes 0b1111_1101,
		// which clears that bit and keeps the others.
		flag = (byte)~flag;
		for (int i = InstanceCount - 1; i >= 0; i--)
		{
			TextureData[i] &= flag;
		}
		DelayCall.AddUnique(ApplyTexture);
	}

	public void AddFlag(IReadOnlyList<int> instances, byte flag)
	{
		if (InstanceCount == 0 || Texture == null)
			return;
		for (int i = instances.Count - 1; i >= 0; i--)
		{
			TextureData[instances[i]] |= flag;
		}
		DelayCall.AddUnique(ApplyTexture);
	}


	public void AddFlag(int instance, byte flag)
	{
		if (InstanceCount == 0 || Texture == null)
			return;
		TextureData[instance] |= flag;
		DelayCall.AddUnique(ApplyTexture);
	}

	public void RemoveFlag(IReadOnlyList<int> instances, byte flag)
	{
		if (InstanceCount == 0 || Texture == null)
			return;
		flag = (byte)~flag;
		for (int i = instances.Count - 1; i >= 0; i--)
		{
			TextureData[instances[i]] &= flag;
		}
		DelayCall.AddUnique(ApplyTexture);
	}


	public void RemoveFlag(int instance, byte flag)
	{
		if (InstanceCount == 0 || Texture == null)
			return;
		flag = (byte)~flag;
		TextureData[instance] &= flag;
		DelayCall.AddUnique(ApplyTexture);
	}
}

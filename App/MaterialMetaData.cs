/*
 * Material metadata that Newtonsoft.Json reads and writes, plus the runtime Material imported from
 * the item's file.
 */
using VALVIDEX.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

[System.Serializable]
public class MaterialMetaData : FileLibraryItem
{
	public const string TriplanarTag = "triplanar";
	public const string TriplanarKeyword = "_TRIPLANAR";
	public const string TriplanarWorldSpaceKeyword = "_TRIPLANAR_WORLD_SPACE";

	[JsonProperty("name")]
	public string Name;

	[JsonProperty("guid")]
	public string GUID;

	[JsonProperty("thumbnail")]
	public string ThumbnailPath;

	/// <summary>
	/// Runtime only. ImportMaterialAsync fills it, and Clone does not copy it.
	/// </summary>
	[JsonIgnore]
	public Material Material { get; set; }

	[JsonProperty("color")]
	public VBColor32 Color = VBColor32.White;

	[JsonProperty("archived")]
	public bool IsArchived;

	[JsonProperty("tags")]
	public List<string> Tags;

	public async Task ImportMaterialAsync(string rootDirectory)
	{
		// Path comes from the base item. The result is null when the file is missing or the import
		// fails, and only a loaded material is renamed.
		Material = await MaterialExportImport.Import(rootDirectory, Path);
		if (Material != null)
		{
			Material.name = Name;
		}
	}

	public void SanitizeTags()
	{
		if (Tags.IsNullOrEmpty())
		{
			return;
		}
		// Removes only the first empty string, then sorts. For example, ["b", "", "a"] becomes
		// ["a", "b"].
		Tags.Remove("");
		Tags.Sort();
	}

	public MaterialMetaData Clone()
	{
		return new MaterialMetaData()
		{
			Name = Name,
			Path = Path,
			GUID = GUID,
			ThumbnailPath = ThumbnailPath,
			Color = Color,
			Tags = Tags.IsNullOrEmpty() ? null : new List<string>(Tags),
		};
	}

	public bool HasTag(string tag)
	{
		return Tags != null && Tags.Contains(tag);
	}

	public override IEnumerable<string> EnumerateFiles()
	{
		yield return Path;
		yield return ThumbnailPath;
	}

	public override string ToString()
	{
		return $"{Name} ({GUID})";
	}
}

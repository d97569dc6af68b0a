/*
 * A serializable pair of icon textures for folder and file items.
 */
using Deets;
using UnityEngine;

[System.Serializable]
public class ImportMenuIcons
{
    [field: SerializeField] public TextureFieldData Folder { get; set; }
    [field: SerializeField] public TextureFieldData File { get; set; }
}

/*
 * Looks up a prefab definition's thumbnail and stores a texture under a guid.
 */
using UnityEngine;

public interface IPrefabThumbnails
{
    public PrefabThumbnail GetThumbnail(
        PrefabDefinition prefabDefinition);

    public void SaveTexture(string guid, Texture2D texture);
}

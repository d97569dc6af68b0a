/*
 * Generic contract over a library of file items keyed by guid and backed by a FileLibrarian. It
 * offers initialisation with a completion callback, item and state lookups, file downloads by
 * relative path, and loading or importing models, with accessors that derive names, guids and
 * paths from an item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVIDEX.Model.Forge;

public interface ICloudModelLibrary<TItem> where TItem : FileLibraryItem, new()
{
    FileLibrarian<TItem> Librarian { get; }

    bool IsInitialized { get; }

    string Directory { get; }

    Dictionary<string, TItem>.ValueCollection AllItems { get; }
    event Action<TItem> OnItemLoaded;
    bool TryGetItem(string guid, out TItem item);
    bool TryGetState(string relativePath, out FileLibraryItemState<TItem> state);
    void LoadModel(string guid, Action<TItem> onItemLoaded);
    void Initialize();
    void OnInitialized(Action onInitialized);
    Task<string> DownloadFile(string relativePath);
    string GetName(TItem item);
    string GetGuid(TItem item);
    string GetModelPath(TItem item);
    string GetThumbnailPath(TItem item);
    bool IsModelLoaded(TItem item);
    Task ImportModelAsync(TItem item);
}

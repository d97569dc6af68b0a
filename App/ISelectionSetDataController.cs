/*
 * Keeps selection sets in an observable list and creates, renames or removes them by guid, using
 * element ids grouped per model.
 */
using System.Collections.Generic;
using Deets;
using UnityEngine;

public interface ISelectionSetDataController
{
    public EventfulList<SelectionSet> SelectionSets { get; }

    /// <summary>
    /// modelIds maps a string key to a list of int ids, with the model name and entity count given
    /// alongside.
    /// </summary>
    public void Create(string guid, Dictionary<string, List<int>> modelIds, string modelName, int entityCount);
    public void Rename(string guid, string label);
    public void Remove(string guid);
}

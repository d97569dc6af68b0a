/*
 * Holds a serialized array of built-in models, each pairing a display name with a prefab, icons
 * and sprites, and answers lookups by name. The name list and the name-to-model dictionary are
 * each built on first use and then reused, so changes to Models after that first call are not
 * picked up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IInbuiltModels
{
    [Serializable]
    public class Model
    {
        public string displayName;
        public GameObject prefab;
        public Texture2D icon;
        public Texture2D thumbnail;
        public Sprite MainSprite;
        public Sprite BorderSprite;
    }

    List<string> GetDisplayNames();
    bool TryGetModel(string name, out Model model);
}

public class InbuiltModels : ScriptableObject, IInbuiltModels
{
    [field: SerializeField]
    public IInbuiltModels.Model[] Models { get; private set; }
    private List<string> _displayNames;
    private Dictionary<string, IInbuiltModels.Model> _nameToModel;

    public List<string> GetDisplayNames()
    {
        // Returns the cached list itself, so a caller that edits it edits the cache. An empty
        // Models array leaves the list empty, and the loop simply runs again on the next call.
        if(_displayNames.IsNullOrEmpty() == false)
        {
            return _displayNames;
        }
        _displayNames ??= new List<string>();
        for (int i = 0; i < Models.Length; i++)
        {
            var model = Models[i];
            _displayNames.Add(model.displayName);
        }
        return _displayNames;
    }

    public bool TryGetModel(string name, out IInbuiltModels.Model model)
    {
        if (_nameToModel == null)
        {
            _nameToModel = new Dictionary<string, IInbuiltModels.Model>();
            for (int i = 0; i < Models.Length; i++)
            {
                var m = Models[i];
                // A second model with the same display name, or a null display name, makes Add
                // throw here.
                _nameToModel.Add(m.displayName, m);
            }
        }
        model = null;
        return string.IsNullOrEmpty(name) == false && _nameToModel.TryGetValue(name, out model);
    }
}

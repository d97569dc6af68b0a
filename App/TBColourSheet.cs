using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colour sheet asset keyed by ElevationColors. Unity serializes the list, and the dictionary is a
/// lookup cache.
/// </summary>
[CreateAssetMenu(fileName = "TBColourSheet", menuName = "TBColourSheet/TBColourSheet")]
public class TBColourSheet : ScriptableObject
{
    [SerializeField] private List<ColorKeyValuePair> _colorList = new List<ColorKeyValuePair>();
    private Dictionary<ElevationColors, Color> _colorMappings;
    
    
    // Ensures that button popup, when changed to a different color or style isn't
    // effected by a missing element key 
    private void OnValidate()
    {
        EnsureAllKeysExist();
    }

    // Fills in missing elements from the dropdown box
    private void EnsureAllKeysExist()
    {
        if (_colorList == null)
        {
            _colorList = new List<ColorKeyValuePair>();
        }

        // Afterwards every enum value appears once. Entries for removed enum values are dropped
        // and new values are added as white.
        HashSet<ElevationColors> allKeys =
            new HashSet<ElevationColors>((ElevationColors[]) Enum.GetValues(typeof(ElevationColors)));
        
        HashSet<ElevationColors> currentKeys = new HashSet<ElevationColors>();
        
        // Walks backwards so RemoveAt does not skip the next entry.
        for (int i = _colorList.Count - 1; i >= 0; i--)
        {
            if (!allKeys.Contains(_colorList[i].key))
            {
                _colorList.RemoveAt(i);
            }
            else
            {
                currentKeys.Add(_colorList[i].key);
            }
        }
        
        foreach (ElevationColors key in allKeys)
        {
            if (!currentKeys.Contains(key))
            {
                _colorList.Add(new ColorKeyValuePair {key = key, value = Color.white});
            }
        }
    }
    
    // Converting list to dictionary to improve performance when finding right value
    public Color GetColor(ElevationColors elevationColor)
    {
        // if not converted yet then convert
        if (_colorMappings == null)
        {
            ConvertListToDictionary();
        }

        // The cache is built on the first lookup and not rebuilt, so later list edits are not
        // seen. A key absent from the list throws KeyNotFoundException.
        return _colorMappings[elevationColor];
    }
    
    private void ConvertListToDictionary()
    {
        _colorMappings = new Dictionary<ElevationColors, Color>();
        foreach (ColorKeyValuePair pair in _colorList)
        {
            // If a key appears twice, the last entry wins.
            _colorMappings[pair.key] = pair.value;
        }
    }
}

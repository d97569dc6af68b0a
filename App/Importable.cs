/*
 * Base selectable entry in an import listing that holds only a display name. Subclasses override
 * SelectableType to label folders and models.
 */
using UnityEngine;
using Esri.GameEngine.Geometry;
using VALVIDEX.Model.Forge.DataManagement;
using VALVIDEX.Utility;
using Lorsania;

public class Importable : ISelectable
{
    public string Name { get; private set; }
    
    public string SelectableName => Name;
    public virtual string SelectableType => "Importable";
    
    public Importable(string name)
    {
        Name = name;
    }
}

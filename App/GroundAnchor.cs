/*
 * Makes a scene object selectable, reporting one fixed name and type.
 */
using UnityEngine;

public class GroundAnchor : MonoBehaviour, ISceneSelectable
{
    public string SelectableName => "XR Ground Anchor";
    public string SelectableType => "XR Ground Anchor";
}

/*
 * A component with no members of its own that supplies IProjectMenuLoadingPanel to a game object.
 */
using UnityEngine;

public class ProjectMenuLoadingPanel : MonoBehaviour, IProjectMenuLoadingPanel
{ 

}

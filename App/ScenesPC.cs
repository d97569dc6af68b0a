/*
 * Sets the PC scene names on IScenes at subsystem registration, before the first scene loads.
 */
using UnityEngine;

public class ScenesPC : IScenes
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	public static void InitScenes()
	{
		IScenes.LoginMenu = "LoginMenuPC";
		IScenes.ProjectMenu = "ProjectMenuPC";
		IScenes.ProjectScene = "ProjectScenePC";
	}
}

/*
 * View that raises project settings events. Five events carry float values: GIS global and object
 * transparency, bump, rotate snap and translate snap. Three parameterless events ask to edit
 * project users, set from the current location and update project data.
 */
using System;

namespace VALVIDEX.View
{
    public interface IProjectSettingsView
    {
        event Action OnEditProjectUsers;
        event Action<float> OnGisGlobalTransparencyChanged;
        event Action<float> OnGisObjectTransparencyChanged;
        event Action<float> OnObjectBumpValueChanged;
        event Action<float> OnObjectRotateSnapValueChanged;
        event Action<float> OnObjectTranslateSnapValueChanged;
        event Action OnSetFromCurrentLocation;
        event Action OnUpdateProjectData;
    }
}

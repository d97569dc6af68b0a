using System.Diagnostics;
using UnityEngine;

public class OSKController : IOSKController
{
    public readonly IApplicationPreferences ApplicationPreferences;
    private const string _oskFileName = "OSK.exe";

    public OSKController(IApplicationPreferences applicationPreferences)
    {
        this.ApplicationPreferences = applicationPreferences;
    }

    /// <summary>
    /// Attempts to open the On-Screen Keyboard "OSK" to allow text to be entered with a touch interface. 
    /// </summary>
    /// <returns>
    /// Returns true if the OSK is enabled and was started, false if it is disabled.
    /// </returns>
    public bool TryOpenOSK()
    {
        if(ApplicationPreferences.OSKEnabled)
        {
            // Starts the on-screen keyboard by file name, resolved through the process search
            // path.
            Process.Start(_oskFileName);
            return true;
        }

        return false;
    }



}

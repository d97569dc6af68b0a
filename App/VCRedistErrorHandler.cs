/*
 * Inserts itself at the head of Unity's log handler chain and forwards every message to the
 * previous handler. Its purpose there is to catch the DllNotFoundException for runtimecore.dll and
 * show a one-time popup offering to open the redistributable install page and quit. It removes
 * itself from the chain once GIS project data is set up, or after the popup is shown.
 */
using System;
using UnityEngine;
using Zenject;

public class VCRedistErrorHandler : ILogHandler, IDisposable
{
    public const string InstallURL = "https://learn.microsoft.com/en-US/cpp/windows/latest-supported-vc-redist";

    public readonly ILogHandler NextHandler;
    public readonly IGisLayerController GisLayerController;

    bool _hasShownDialog = false;

    public VCRedistErrorHandler([InjectOptional] IGisLayerController gisLayerController)
    {
        NextHandler = Debug.unityLogger.logHandler;
        // The replaced handler is kept as NextHandler so that nothing logged is lost.
        Debug.unityLogger.logHandler = this;

        GisLayerController = gisLayerController;
        if (GisLayerController != null)
        {
            GisLayerController.OnProjectGisDataSetup += OnProjectGisDataSetup;
        }
    }

    public void Dispose()
    {
        if (GisLayerController != null)
        {  
            GisLayerController.OnProjectGisDataSetup -= OnProjectGisDataSetup;
        }

        // Restoring only while still at the head avoids discarding a handler installed later.
        // Dispose can run twice (GIS setup, then popup), and the second call changes nothing.
        if (Debug.unityLogger.logHandler == this)
        {
            Debug.unityLogger.logHandler = NextHandler;
        }
    }

    private void OnProjectGisDataSetup(ProjectGisData data)
    {
        Dispose();
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        NextHandler.LogFormat(logType, context, format, args);
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        if (exception is DllNotFoundException dllEx && dllEx.Message.Contains("runtimecore.dll"))
        {
            if (_hasShownDialog)
                return;
            _hasShownDialog = true;

            Dispose();

            // Create is a delegate that may be unset, hence the null-conditional call.
            var popup = IPopupFactory<IUserInputView>.Create?.Invoke();
            if (popup == null)
            {
                Debug.LogError("Unable to create IUserInputView");
            }
            else
            {
                popup.Title = "ArcGIS Error";
                popup.AddMultiLineTextField("Visual C++ Redistributable is required to use Lorsania Builder but is not installed.");
                popup.AddButton("Get Visual C++ Redistributable and close Lorsania Builder", () => {
                    Application.OpenURL(InstallURL);
                    Application.Quit();
                }, dontHide: true);
            }
        }

        // Every exception is forwarded, including the one that triggered the popup.
        NextHandler.LogException(exception, context);
    }
}

/*
 * Runs a video export of the scene. StartExport saves the current graphics mode and Unity log
 * handler, forces Ultra graphics, routes logging through this class, picks the main or overlay
 * camera, builds a capture encoder from user preferences and pauses the event service. StopExport
 * reverses those steps, disposes the encoder and can delete its output, and does nothing unless an
 * export is running. While exporting, any logged error, assert or exception is forwarded to the
 * previous handler, reported as a notification, passed to the caller's callback and ends the
 * export with the partial file deleted.
 */
using FFmpeg.AutoGen;
using System.IO;
using System;
using UnityEngine;

public class SequenceRecordingController : IDisposable, ISequenceRecordingController, ILogHandler
{
   public readonly IEventSourcingApiController EventSourcing;
   public readonly ICameraCaptureCreator CameraCaptureCreator;
   public readonly IPreferences Preferences;
   public readonly IApplicationSettingsController ApplicationSettingsController;
   public readonly IMainCamera MainCamera;
   public readonly IOverlayCamera OverlayCamera;
   public readonly IOrbitCamera OrbitCamera;
   public readonly IFolderLocationPopup FolderLocationPopup;
   public readonly IDashboardData DashboardData;
   public readonly IGisStatus ArcGISStatus;

   /// <summary>
   /// Graphics mode in effect before StartExport, restored by StopExport.
   /// </summary>
   private GraphicsMode _graphicsMode;

   /// <summary>
   /// Handler that was active before the export; LogFormat and LogException forward to it, so they
   /// depend on StartExport having set it.
   /// </summary>
   private ILogHandler _previousLogHandler;

   /// <summary>
   /// Kept so the same delegate instance can be removed from the encoder and invoked from
   /// HandleError.
   /// </summary>
   private Action _onError;

   public ICameraCaptureEncoder Encoder { get; private set; }

   public bool IsExporting { get; private set; }
   /// <summary>
   /// Reads Encoder, which is null before StartExport and after StopExport, so this only works
   /// during an export.
   /// </summary>
   public bool IsWaitingCapture => Encoder.IsWaitingCapture;

   public SequenceRecordingController(
      IEventSourcingApiController eventSourcing,
      ICameraCaptureCreator cameraCaptureCreator,
      IPreferences preferences,
      IApplicationSettingsController applicationSettingsController,
      IMainCamera mainCamera,
      IOverlayCamera overlayCamera,
      IOrbitCamera orbitCamera,
      IFolderLocationPopup folderLocationPopup,
      IDashboardData dashboardData,
      IGisStatus arcGISStatus)
   {
      EventSourcing = eventSourcing;
      CameraCaptureCreator = cameraCaptureCreator;
      Preferences = preferences;
      ApplicationSettingsController = applicationSettingsController;
      MainCamera = mainCamera;
      OverlayCamera = overlayCamera;
      OrbitCamera = orbitCamera;
      FolderLocationPopup = folderLocationPopup;
      DashboardData = dashboardData;
      ArcGISStatus = arcGISStatus;
   }

   public void Dispose()
   {
      // Stops without deleting the file; a no-op if no export is running.
      StopExport(false);
   }

   public bool CanExport()
   {
      // On failure both the folder location popup and an explanatory popup are shown and the
      // export is refused.
      if (!FolderValidator.CanReadAndWriteTo(LorsaniaFoldersBuilder.VideoFolder.Value))
      {
         FolderLocationPopup.Show();

         var popup = IPopupFactory<IUserInputView>.Create();

         popup.Title = "Cannot Export Video";

         popup.AddMultiLineTextField(
            "The Video Export folder does not exist or cannot be written to. " +
            "\nPlease check the Video Export folder in Folder Locations.");

         popup.AddCancelButton("Okay");

         return false;
      }

      return true;
   }

   public void StartExport(string sequenceName, Action onError)
   {
      // Saved before forcing Ultra so StopExport can put it back.
      _graphicsMode = ApplicationSettingsController.CurrentGraphicsMode;
      ApplicationSettingsController.CurrentGraphicsMode = GraphicsMode.Ultra;

      _previousLogHandler = Debug.unityLogger.logHandler;
      // From here every Unity log message passes through LogFormat or LogException.
      Debug.unityLogger.logHandler = this;

      if (OrbitCamera.enabled)
         OrbitCamera.SetTargetVisible(false);

      MainCamera.FullScreen = true;

      var camera = MainCamera.Camera;
      // With the overlay included, the dashboard is parented to the overlay at the video size and
      // the overlay camera becomes the captured one.
      if (Preferences.VideoIncludeOverlay.Value)
      {
         DashboardData.ParentViewToOverlay(
            Preferences.VideoWidth.Value, 
            Preferences.VideoHeight.Value);

         camera = OverlayCamera.Camera;
         camera.enabled = true;
         // Clears the view-overlay layer bits; StopExport sets them back with |=.
         camera.cullingMask &= ~LorsaniaLayers.ViewOverlayMask;
      }
      else
         OverlayCamera.Camera.enabled = false;

      var directory = LorsaniaFoldersBuilder.VideoFolder.Value;

      sequenceName = sequenceName.ValidateFile();

      var outputPath = Path.Combine(directory, sequenceName);

      // The delay preference is in milliseconds, so 500 becomes 0.5 seconds.
      Encoder = CameraCaptureCreator.Create(
         camera: camera,
         codec: Preferences.VideoCodec.Value,
         width: Preferences.VideoWidth.Value,
         height: Preferences.VideoHeight.Value,
         antiAliasing: RenderingPipelineUtils.GetRenderPipelineAntiAliasing(),
         quality: Preferences.VideoQuality.Value,
         frameRate: Preferences.VideoFrameRate.Value,
         maximumAwaitDelaySeconds: Preferences.VideoMaxFrameDelayMilliseconds.Value / 1000f,
         completeMethod: ArcGISStatus.IsDrawStatusComplete,
         path: outputPath,
         imageSequence: Preferences.VideoImageSequence.Value);

      _onError = onError;
      Encoder.OnError += _onError;

      // The scene view renders into the encoder's texture until StopExport sets it back to null.
      SceneViewArea.SetCameraRenderTexture(Encoder.RenderTexture);

      EventSourcing.CurrentApi.EventService.Pause(this);

      IsExporting = true;
   }

   public void StopExport(bool deleteFile)
   {
      // Guards against a second stop, such as Dispose after an error-triggered stop.
      if (!IsExporting)
         return;

      MainCamera.FullScreen = false;

      // Null-or-destroyed checks let the restore steps skip cameras that no longer exist.
      if (!OverlayCamera.IsNullOrDestroyed())
      {
         if (!OverlayCamera.Camera.IsNullOrDestroyed())
         {
            OverlayCamera.Camera.enabled = true;
            OverlayCamera.Camera.cullingMask |= LorsaniaLayers.ViewOverlayMask;
         }
      }

      if (!OrbitCamera.IsNullOrDestroyed())
      {
         if (OrbitCamera.enabled)
            OrbitCamera.SetTargetVisible(Preferences.OrbitCameraShowPivot.Value);
      }

      if (Encoder != null)
      {
         SceneViewArea.SetCameraRenderTexture(null);

         // Removal needs the same delegate instance that StartExport added.
         Encoder.OnError -= _onError;

         _onError = null;

         Encoder.Dispose();

         if (deleteFile)
            Encoder.DeleteFile();

         Encoder = null;
      }

      if (_previousLogHandler != null)
      {
         Debug.unityLogger.logHandler = _previousLogHandler;

         _previousLogHandler = null;
      }

      if (Preferences.VideoIncludeOverlay.Value)
         DashboardData.ResetViewTransform();

      ApplicationSettingsController.CurrentGraphicsMode = _graphicsMode;

      EventSourcing.CurrentApi.EventService.UnPause(this);

      IsExporting = false;
   }
   
   public void LogFormat(LogType logType, UnityEngine.Object context, string format,
      params object[] args)
   {
      // Forwarded first so the message still reaches the normal log before errors abort the
      // export.
      _previousLogHandler.LogFormat(logType, context, format, args);

      if (logType is LogType.Error or LogType.Assert or LogType.Exception)
         HandleError($"{logType}: {string.Format(format, args)}");
   }

   public void LogException(Exception exception, UnityEngine.Object context)
   {
      _previousLogHandler.LogException(exception, context);

      // Every exception, unlike LogFormat messages, ends the export.
      HandleError($"{exception}");
   }

   private void HandleError(string error)
   {
      var notification = Notifications.Create(
         "Sequence Export Error",
         NotificationStatus.Error);

      notification.AddSubNotification(error, NotificationStatus.Error);

      notification.DeactivateAfterTime(false);

      // Invoked before StopExport, because StopExport clears _onError.
      _onError?.Invoke();

      // Deletes the partial output and restores the previous log handler, so later errors are no
      // longer caught here.
      StopExport(true);
   }
}

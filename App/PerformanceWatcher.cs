/*
 * Watches the frame rate from construction until Dispose, and after a sustained slowdown pauses
 * rendering and asks the user how to continue. The constructor subscribes to project-object
 * loading events and starts the Watch coroutine. Watch averages the frame rate from the first slow
 * frame and calls ShowWarning once that average has stayed below 5 fps for 10 seconds. ShowWarning
 * stops the watch and disables the main camera. The Hide and Dismiss choices re-enable the camera,
 * and only HideAllModels restarts watching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PerformanceWatcher : IDisposable
{
    private readonly IProjectObjectController ProjectObjectController;
    private readonly IProjectController ProjectController;
    private readonly ICoroutineRunner CoroutineRunner;
    private readonly IMainCamera MainCamera;
    private readonly IProjectObjectManager ProjectObjectManager;
    private readonly ISequenceRecordingController SequenceRecordingController;
    private readonly IApplicationSettingsController ApplicationSettingsController;

    /// <summary>
    /// Holds objects that have started loading but not finished; the warning is held back while any
    /// remain.
    /// </summary>
    private readonly List<ProjectObjectData> _queuedProjectObjects = new List<ProjectObjectData>();

    private const float _fpsThreshold = 5f;
    private const float _timeThreshold = 10f;
    private Coroutine _watchCoroutine;
    private bool _isWarningShown;

    /// <summary>
    /// Load stalls and sequence exports are expected to be slow, so neither counts toward a
    /// warning.
    /// </summary>
    private bool CanShowWarning => _queuedProjectObjects.IsNullOrEmpty() && !SequenceRecordingController.IsExporting;

    public PerformanceWatcher(IProjectObjectController projectObjectController, IProjectController projectController, ICoroutineRunner coroutineRunner, IMainCamera mainCamera, IProjectObjectManager projectObjectManager, ISequenceRecordingController sequenceRecordingController, IApplicationSettingsController applicationSettingsController)
    {
        this.ProjectObjectController = projectObjectController;
        this.CoroutineRunner = coroutineRunner;
        this.MainCamera = mainCamera;
        this.ProjectController = projectController;
        this.ProjectObjectManager = projectObjectManager;
        this.SequenceRecordingController = sequenceRecordingController;
        this.ApplicationSettingsController = applicationSettingsController;

        ProjectObjectController.OnProjectObjectLoading += OnProjectObjectLoading;
        ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;

        StartWatch();
    }

    public void Dispose()
    {
        ProjectObjectController.OnProjectObjectLoading -= OnProjectObjectLoading;
        ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;

        StopWatch();
    }

    private void StartWatch()
    {
        CoroutineRunner.StartUniqueCoroutine(ref _watchCoroutine, Watch());
    }

    private void StopWatch()
    {
        // Dispose can run after the runner is gone, so it is checked before the coroutine is
        // stopped.
        if (!CoroutineRunner.IsNullOrDestroyed())
        {
            CoroutineRunner.StopCoroutine(_watchCoroutine);
        }
    }
    private void OnProjectObjectLoading(ProjectObjectData data)
    {
        _queuedProjectObjects.Add(data);
    }

    private void OnProjectObjectLoaded(IProjectObject projectObject)
    {
        _queuedProjectObjects.Remove(projectObject.Data);
    }

    private System.Collections.IEnumerator Watch()
    {
        float lowFpsStartTime = 0f;
        bool isTrackingLowFps = false;
        int totalFrames = 0;
        float totalTime = 0f;

        while (true)
        {
            float currentFps = 1f / Time.unscaledDeltaTime;
            float currentTime = Time.realtimeSinceStartup;

            // Once tracking has started, it continues even when individual frames rise above the
            // threshold, so the average decides.
            if (CanShowWarning && (currentFps < _fpsThreshold || isTrackingLowFps))
            {
                if (!isTrackingLowFps)
                {
                    isTrackingLowFps = true;
                    lowFpsStartTime = currentTime;
                    totalFrames = 0;
                    totalTime = 0f;
                }

                totalFrames++;
                totalTime += Time.unscaledDeltaTime;

                // A single 0.3 s frame (about 3.3 fps) starts tracking, but a following 0.016 s
                // frame gives 2 / 0.316 ≈ 6.3 fps and tracking stops. Steady 0.25 s frames average
                // 4 fps and warn after 10 s.
                float averageFps = totalFrames / totalTime;

                if (averageFps < _fpsThreshold && (currentTime - lowFpsStartTime) >= _timeThreshold)
                {
                    ShowWarning();
                }
                else if (averageFps >= _fpsThreshold)
                {
                    isTrackingLowFps = false;
                    totalFrames = 0;
                    totalTime = 0f;
                }
            }
            else
            {
                // Any pending load or export discards the running average, so tracking restarts
                // from zero afterwards.
                if (isTrackingLowFps)
                {
                    isTrackingLowFps = false;
                    totalFrames = 0;
                    totalTime = 0f;
                }
            }

            yield return null;
        }
    }

    private void ShowWarning()
    {
        if (_isWarningShown)
        {
            return;
        }

        _isWarningShown = true;
        // Stops the loop that called this method, so no further checks run while the popup is
        // open.
        StopWatch();

        // Rendering is paused until the user chooses Hide or Dismiss.
        MainCamera.Camera.enabled = false;

        var userInputView = IPopupFactory<IUserInputView>.Create();
        userInputView.Title = "Low Perfomance Warning";

        userInputView.AddMultiLineTextField($"Low performance detected. Current Graphics is set to {ApplicationSettingsController.CurrentGraphicsMode}. How would you like to continue?");

      
        userInputView.AddButton("Set Graphics to Low and Hide All Models", () => 
        { 
            ApplicationSettingsController.SetLowGraphicsMode();
            HideAllModels();
        }, false, false, true);
        userInputView.AddButton("Hide All Models", () => { HideAllModels(); }, false, false, true);
        userInputView.AddButton("Return to Project Menu", () => { ProjectController.ReturnToProjectMenu(); }, false, false, true);
        userInputView.AddCancelButton("Dismiss", () =>
        {
            _isWarningShown = false;
            MainCamera.Camera.enabled = true;
        });
    }

    /// <summary>
    /// Clears the flag, hides every project object under the controller mask, restores rendering
    /// and starts a fresh watch.
    /// </summary>
    private void HideAllModels()
    {
        _isWarningShown = false;

        foreach (var projectObject in ProjectObjectManager.ProjectObjects)
        {
            projectObject.ModelLinker.Hide(ProjectObjectModelLinker.VisibilityMaskForController);
        }

        MainCamera.Camera.enabled = true;

        StartWatch();
    }
}

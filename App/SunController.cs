/*
 * Drives the sun from the sun settings and from the current timeline time. Shadows, intensity and
 * the auto flag come from settings. In manual mode a single rotation value aims the sun. In auto
 * mode each time change recomputes the solar position for the project's coordinates. The time
 * comes from the project timeline while a programme exists, otherwise from the stream timeline,
 * and creating or removing a programme moves the time subscription between them. During playback
 * the sun jumps straight to each time. Otherwise it waits 0.5 s and then animates over 2 s from
 * the last applied time of day. Night is signalled when the altitude drops to 4 degrees or less.
 */
using System;
using System.Collections;
using VALVIDEX.Controller;
using UnityEngine;

public class SunController : ISunController, IDisposable
{
    public readonly IProjectController ProjectController;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly ISunSettings SunSettings;
    public readonly ISun Sun;
    public readonly ISequencesEvents SequencesEvents;
    public readonly IStreamTimeline StreamTimeline;
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IProgrammeController ProgrammeController;
    public readonly IStreamTimelinePlaybackControls StreamTimelinePlaybackControls;

    public event Action<bool> OnNightToggled = (a) => { };

    bool _isAuto;
    double _latitude;
    double _longitude;
    public bool isNight;
    DateTime CurrentTime => ProgrammeDataController.CurrentProgramme != null ? ProjectTimeline.CurrentDateTime.Value : StreamTimeline.CurrentDateTime.Value;
    /// <summary>
    /// Last time applied to the sun, used as the start of the next animation. It stays
    /// DateTime.MinValue until a time has been applied.
    /// </summary>
    DateTime _currentTime;

    Coroutine _sunLerpCo;
    const float LerpWait = 0.5f;
    const float LerpTime = 2f;

    bool _sequencePlayback;

    public SunController(
        IProjectController projectController,
        IProjectTimeline projectTimeline,
        ICoroutineRunner coroutineRunner,
        ISunSettings sunSettings,
        ISun sun,
        ISequencesEvents sequencesEvents,
        IStreamTimeline streamTimeline,
        IProgrammeDataController programmeDataController,
        IProgrammeController programmeController,
        IStreamTimelinePlaybackControls streamTimelinePlaybackControls)
    {
        ProjectController = projectController;
        ProjectTimeline = projectTimeline;
        CoroutineRunner = coroutineRunner;
        SunSettings = sunSettings;
        Sun = sun;
        SequencesEvents = sequencesEvents;
        StreamTimeline = streamTimeline;
        ProgrammeDataController = programmeDataController;
        ProgrammeController = programmeController;
        StreamTimelinePlaybackControls = streamTimelinePlaybackControls;

        SequencesEvents.OnPlaybackSet += OnPlaybackSet;

        SunSettings.Shadows.OnValueChangedTo += SetSunShadows;
        SunSettings.Auto.OnValueChangedTo += SetSunAuto;
        SunSettings.Rotation.OnValueChangedTo += SetSunRotation;
        SunSettings.Intensity.OnValueChangedTo += SetSunIntensity;

        // Pushes the initial setting values to the sun through a deferred call. Rotation is not
        // included here, because SetSunAuto applies it when auto is off.
        DelayCall.AddUnique(() =>
        {
            SetSunShadows(SunSettings.Shadows.Value);
            SetSunAuto(SunSettings.Auto.Value);
            SetSunIntensity(SunSettings.Intensity.Value);
        });

        // Reads the coordinates once before subscribing, so the latitude and longitude are set
        // before any time change arrives.
        OnCurrentProjectUpdated(ProjectController.ProjectData, false);
        ProjectController.OnCurrentProjectUpdated += OnCurrentProjectUpdated;
        ProgrammeController.OnProgrammeCreated += OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved += OnProgrammeRemoved;
        // Only one timeline is subscribed at a time; the programme created and removed handlers
        // move this subscription.
        if (ProgrammeDataController.CurrentProgramme != null)
        {
            ProjectTimeline.CurrentDateTime.OnValueChanged += OnCurrentTimeChanged;
        }
        else
        {
            StreamTimeline.CurrentDateTime.OnValueChanged += OnCurrentTimeChanged;
        }
    }

    public void Dispose()
    {
        SequencesEvents.OnPlaybackSet -= OnPlaybackSet;

        SunSettings.Shadows.OnValueChangedTo -= SetSunShadows;
        SunSettings.Auto.OnValueChangedTo -= SetSunAuto;
        SunSettings.Rotation.OnValueChangedTo -= SetSunRotation;
        SunSettings.Intensity.OnValueChangedTo -= SetSunIntensity;

        ProjectController.OnCurrentProjectUpdated -= OnCurrentProjectUpdated;
        // Both timelines are unsubscribed, because which one holds the handler depends on the
        // programme events received so far.
        ProjectTimeline.CurrentDateTime.OnValueChanged -= OnCurrentTimeChanged;
        StreamTimeline.CurrentDateTime.OnValueChanged -= OnCurrentTimeChanged;
        ProgrammeController.OnProgrammeCreated -= OnProgrammeCreated;
        ProgrammeController.OnProgrammeRemoved -= OnProgrammeRemoved;
    }

    void OnProgrammeCreated(Programme a)
    {
        StreamTimeline.CurrentDateTime.OnValueChanged -= OnCurrentTimeChanged;
        // Moves the time handler from the stream timeline to the project timeline, matching the
        // source that CurrentTime now reads.
        ProjectTimeline.CurrentDateTime.InvokeAndRegisterOnValueChanged(OnCurrentTimeChanged);
    }

    private void OnProgrammeRemoved(Programme a, bool __)
    {
        ProjectTimeline.CurrentDateTime.OnValueChanged -= OnCurrentTimeChanged;
        StreamTimeline.CurrentDateTime.InvokeAndRegisterOnValueChanged(OnCurrentTimeChanged);
    }

    void OnPlaybackSet(bool isOn)
    {
        _sequencePlayback = isOn;
    }

    void SetSunShadows(bool isOn)
    {
        Sun.Shadows = isOn;
    }

    void SetSunAuto(bool isOn)
    {
        _isAuto = isOn;

        // Turning auto on recomputes the position from the current time. Turning it off stops any
        // running animation and returns to the manual rotation.
        if (_isAuto)
        {
            OnCurrentTimeChanged();
        }
        else
        {
            if (_sunLerpCo != null)
            {
                CoroutineRunner.StopCoroutine(_sunLerpCo);
            }

            SetSunRotation(SunSettings.Rotation.Value);
        }
    }

    void SetSunRotation(float rotation)
    {
        Sun.SetManualRotation(rotation);
    }

    void SetSunIntensity(float intensity)
    {
        Sun.Intensity = intensity;
    }

    void OnCurrentProjectUpdated(ProjectData data, bool a)
    {
        if (data is not null)
        {
            _latitude = data.latitude;
            _longitude = data.longitude;
        }
        else
        {
            // Fixed default coordinates used when there is no project data.
            _latitude = 40.691242;
            _longitude = -74.054921;
        }
    }

    void OnCurrentTimeChanged()
    {
        // DateTime.MinValue is treated as "no time yet" and is ignored.
        if (!_isAuto || CurrentTime == DateTime.MinValue) return;

        // During sequence or stream playback the position is set at once on every change.
        // Otherwise the animation is started through StartUniqueCoroutine with _sunLerpCo.
        if (_sequencePlayback || StreamTimelinePlaybackControls.OnPlaybackToggled.Value)
        {
            SetSunTimeRotation(CurrentTime);
        }
        else
        {
            CoroutineRunner.StartUniqueCoroutine(ref _sunLerpCo, WaitAndLerpSun());
        }
    }

    SunPosition.Position GetSunPosition(DateTime currentTime)
    {
        var offsetLong = _longitude / 15.0;
        // The wall time is re-stamped as UTC, and longitude/15 hours is subtracted from it. For
        // example, longitude -75 gives an offset of -5, so 12:00 becomes 17:00 UTC. Because the
        // Kind is Utc, ToUniversalTime in CalculateSunPosition leaves the value unchanged.
        currentTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second, DateTimeKind.Utc).AddHours(-offsetLong);

        return SunPosition.CalculateSunPosition(currentTime, _latitude, _longitude);
    }

    void CheckNight(SunPosition.Position position)
    {
        // An altitude of 4 degrees or less counts as night. OnNightToggled fires only when the
        // state flips.
        var night = position.Altitude <= 4;

        if (night != isNight)
        {
            isNight = night;
            OnNightToggled(isNight);
        }
    }

    void SetSunTimeRotation(DateTime currentTime)
    {
        var position = GetSunPosition(currentTime);
        Sun.Position = position;

        CheckNight(position);

        // Records the applied time so that the next animation starts from it.
        _currentTime = currentTime;
    }

    IEnumerator WaitAndLerpSun()
    {
        yield return new WaitForSeconds(LerpWait);

        var endDateTime = CurrentTime;
        // The start keeps the end's date but uses the last applied time of day, so only the time
        // of day is swept. For example, from 09:00 to 15:00 over 2 s, t = 0.5 gives 12:00. If the
        // new time is earlier in the day, totalTicks is negative and the sweep runs backward.
        var startDateTime = new DateTime(endDateTime.Year, endDateTime.Month, endDateTime.Day, _currentTime.Hour, _currentTime.Minute, _currentTime.Second);

        var totalTicks = endDateTime.Ticks - startDateTime.Ticks;

        var startTime = Time.time;

        while (Time.time - startTime < LerpTime)
        {
            double t = (Time.time - startTime) / LerpTime;

            var currentTime = startDateTime.AddTicks((long)(totalTicks * t));

            SetSunTimeRotation(currentTime);

            yield return null;
        }

        // After the loop, the exact end time is applied, because the last frame's t stays below 1.
        SetSunTimeRotation(endDateTime);
    }
}

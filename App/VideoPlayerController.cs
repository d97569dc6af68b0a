/*
 * Drives a video player UI. It prepares a stream URL, renders into a RenderTexture sized to the
 * video, and keeps a frame-based slider, a time label and a pause toggle in step with playback.
 * Dragging the slider pauses the player and records a target frame, then seeks to that frame on
 * release and resumes only if the video had been playing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoPlayerController : MonoBehaviour
{
    public event System.Action OnPrepared = delegate { };


    /// <summary>
    /// True from pointer down until the seek, which stops Update from moving the slider under the
    /// user.
    /// </summary>
    private bool _isDraggingSlider;
    private bool _wasPlaying;
    /// <summary>
    /// Frame to seek to when dragging or clicking ends; it is reset to 0 after each seek.
    /// </summary>
    private long _targetFrame;
    private RenderTexture _renderTexture;

    [field: SerializeField]
    public RawImage VideoImage { get; private set; }

    [field: SerializeField]
    public VideoPlayer VideoPlayer { get; private set; }

    [field: SerializeField]
    public Slider PlaybackSlider { get; private set; }

    [field: SerializeField]
    public TMPro.TMP_Text PlaybackText { get; private set; }

    [field: SerializeField]
    public TBToggle PauseToggle { get; private set; }

    [field: SerializeField]
    public PointerHandler PlaybackSliderPointerHandler { get; private set; }

    [field: SerializeField]
    public AspectRatioFitter AspectRatio { get; private set; }

    protected virtual void Awake()
    {
        PauseToggle.onValueChanged.AddListener(PauseToggled);
        PlaybackSlider.onValueChanged.AddListener(OnSliderValueChanged);

        PlaybackSliderPointerHandler.OnPointerDown += SetDraggingEnabled;
        PlaybackSliderPointerHandler.OnPointerUp += SetDraggingDisabled;
        PlaybackSliderPointerHandler.OnPointerClick += OnSliderClicked;

        VideoPlayer.prepareCompleted += OnVideoPrepared;
        VideoPlayer.loopPointReached += OnVideoFinished;
    }

    protected virtual void OnDisable()
    {
        // Forcing the toggle on pauses playback through PauseToggled before Stop clears the URL,
        // so the toggle reads paused when the view is shown again.
        PauseToggle.SetIsOnForceNotify(true);
        Stop();
    }

    private void Update()
    {
        if (VideoPlayer.isPlaying && !_isDraggingSlider)
        {
            // Set without notify, so OnSliderValueChanged does not treat playback movement as a
            // target frame.
            PlaybackSlider.SetValueWithoutNotify(VideoPlayer.frame);
            SetPlaybackText();
        }
    }

    public void Prepare(string videoStreamUrl)
    {
        VideoPlayer.url = videoStreamUrl;
        VideoPlayer.Prepare();

        // The toggle being on means paused, so a newly prepared video waits for the user to start
        // it.
        PauseToggle.SetIsOnForceNotify(true);
    }

    public void Stop()
    {
        VideoPlayer.Stop();
        VideoPlayer.url = string.Empty;
    }

    private void OnVideoPrepared(VideoPlayer source)
    {
        if (source.width > 0 && source.height > 0)
        {
            PrepareRenderTexture(source);
            OnPrepared();

            PlaybackSlider.maxValue = source.frameCount;
            PlaybackSlider.value = 0;
            // For example, a 1920x1080 video gives an aspect ratio of about 1.778.
            AspectRatio.aspectRatio = source.width / (float)source.height;

            SetPlaybackText();

            // This field is set from a coroutine on the unity side and so the render texture is empty on the first frame, do an extra à la bruteforce to play 1 frame and then pause within this coroutine thread to play nice.
            source.Play();
            source.Pause();
            source.frame = 0;
        }
    }

    private void PrepareRenderTexture(VideoPlayer source)
    {
        // The previous texture is released and destroyed before a new one replaces it, so repeated
        // Prepare calls do not keep old textures.
        if (_renderTexture != null)
        {
            _renderTexture.Release();
            Destroy(_renderTexture);
        }

        RenderTexture texture = new ((int)source.width, (int)source.height, 0)
        {
            useMipMap = true,
            autoGenerateMips = true
        };

        _renderTexture = texture;
        VideoImage.texture = texture;
        source.targetTexture = texture;
    }

    private void OnVideoFinished(VideoPlayer source)
    {
        // At the end of the video the toggle switches to paused, so pressing it again restarts
        // playback through the rewind in PauseToggled.
        PauseToggle.SetIsOnForceNotify(true);
    }

    private void OnSliderClicked(PointerEventData eventData)
    {
        _targetFrame = (long)PlaybackSlider.value;
        ResumePlayback();
    }

    private void SetDraggingEnabled(PointerEventData eventData)
    {
        _wasPlaying = VideoPlayer.isPlaying;
        _isDraggingSlider = true;
        VideoPlayer.Pause();
    }

    private void SetDraggingDisabled(PointerEventData eventData)
    {
        ResumePlayback();
    }

    private void ResumePlayback()
    {
        // Seeks first, then resumes only if playback was running when the drag began.
        VideoPlayer.frame = _targetFrame;

        if (_wasPlaying)
        {
            VideoPlayer.Play();
        }

        SetPlaybackText();
        _isDraggingSlider = false;
        _targetFrame = 0;
    }

    private void PauseToggled(bool isOn)
    {
        if (isOn)
        {
            VideoPlayer.Pause();
        }
        else
        {
            // The ulong cast also sends a negative frame past frameCount, so that position
            // restarts from frame 0 as well.
            if ((ulong)VideoPlayer.frame >= VideoPlayer.frameCount)
            {
                VideoPlayer.frame = 0;
            }

            VideoPlayer.Play();
        }
    }

    private void OnSliderValueChanged(float value)
    {
        if (VideoPlayer.isPrepared && _isDraggingSlider)
        {
            _targetFrame = (long)value;
        }
    }

    private void SetPlaybackText()
    {
        // The slider value is a frame index, so dividing by frameRate gives seconds. For example,
        // frame 450 at 30 fps shows 00:15 before the total length.
        PlaybackText.text = $"{FormatTime(PlaybackSlider.value / VideoPlayer.frameRate)}/{FormatTime(VideoPlayer.length)}";
    }

    private string FormatTime(double timeInSeconds)
    {
        int minutes = Mathf.FloorToInt((float)timeInSeconds / 60f);
        // Seconds are the floored remainder, so 125.7 s gives 02:05. D2 pads to two digits, but
        // longer minute counts still print in full.
        int seconds = Mathf.FloorToInt((float)timeInSeconds - minutes * 60);
        return string.Format("{0:D2}:{1:D2}", minutes, seconds);
    }
}

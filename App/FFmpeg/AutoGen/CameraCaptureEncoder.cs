/*
 * Encodes camera frames to disk through one shared per-frame path. The constructor points the
 * camera at its own RenderTexture, opens either an output folder or an FFmpeg file, and starts
 * CaptureLoop on a hidden runner object. Each loop pass waits for the end of a frame, then either
 * holds the game clock or calls Capture. Capture copies the pixels into _readback and writes a PNG
 * or encodes the frame. _frameIndex names the PNG files and also timestamps the video frames.
 * Dispose stops the loop, flushes and writes the video trailer, and frees the native FFmpeg
 * objects, so it must be called to get a complete file.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace FFmpeg.AutoGen
{
    /// <summary>
    /// Captures a camera through a RenderTexture at the end of every frame and writes the frames out:
    /// numbered PNG files in a folder for an image sequence, else an MP4 encoded by FFmpeg (H.264, 8 or
    /// 10 bit, or H.265). A frame is taken once completeMethod reports the scene drawn, or once the maximum
    /// delay has passed; while it waits the game clock is held (time scale 0).
    /// </summary>
    public unsafe class CameraCaptureEncoder : ICameraCaptureEncoder
    {
        public class Creator : ICameraCaptureCreator
        {
            public ICameraCaptureEncoder Create(Camera camera, VideoCodec codec, int width, int height, int antiAliasing, int quality,
                int frameRate, float maximumAwaitDelaySeconds, Func<bool> completeMethod, string path, bool imageSequence)
                => new CameraCaptureEncoder(camera, codec, width, height, antiAliasing, quality, frameRate, maximumAwaitDelaySeconds, completeMethod, path, imageSequence);
        }

        /// <summary>
        /// An empty component whose only use is to host the CaptureLoop coroutine.
        /// </summary>
        private class CaptureRunner : MonoBehaviour { }

        public event Action OnError = () => { };
        public RenderTexture RenderTexture { get; }
        public bool IsWaitingCapture { get; private set; }

        private readonly Camera _camera;
        private readonly RenderTexture _previousTarget;
        private readonly Func<bool> _completeMethod;
        private readonly float _maximumAwaitDelaySeconds;
        private readonly bool _imageSequence;
        private readonly string _outputPath;
        private readonly Texture2D _readback;
        private readonly CaptureRunner _runner;
        /// <summary>
        /// The time scale in force when capture started; the loop and Dispose put it back after
        /// setting it to 0.
        /// </summary>
        private readonly float _timeScale;
        private int _frameIndex;
        /// <summary>
        /// Real time of the last capture, or of construction; the wait limit is measured from it.
        /// </summary>
        private float _frameDueTime;
        private bool _disposed;

        private AVFormatContext* _format;
        private AVCodecContext* _codec;
        private AVStream* _stream;
        private AVFrame* _frame;
        private AVPacket* _packet;
        private SwsContext* _sws;

        public CameraCaptureEncoder(Camera camera, VideoCodec codec, int width, int height, int antiAliasing, int quality,
            int frameRate, float maximumAwaitDelaySeconds, Func<bool> completeMethod, string path, bool imageSequence)
        {
            _camera = camera;
            _completeMethod = completeMethod;
            _maximumAwaitDelaySeconds = maximumAwaitDelaySeconds;
            _imageSequence = imageSequence;
            // For a video the extension is appended to the path; for an image sequence the path
            // itself is the folder.
            _outputPath = imageSequence ? path : path + ".mp4";

            // Antialiasing values below 1 become 1.
            RenderTexture = new RenderTexture(width, height, 24) { antiAliasing = Math.Max(1, antiAliasing) };
            // Kept so Dispose can hand the camera back its previous target.
            _previousTarget = camera.targetTexture;
            camera.targetTexture = RenderTexture;
            // RGBA32 at 4 bytes per pixel matches the RGBA source format given to sws_getContext
            // and the stride arithmetic in EncodeFrame.
            _readback = new Texture2D(width, height, TextureFormat.RGBA32, false);

            if (imageSequence)
                Directory.CreateDirectory(_outputPath);
            else
                OpenVideo(codec, width, height, quality, frameRate);

            // Read before the loop can set the time scale to 0.
            _timeScale = Time.timeScale;
            _frameDueTime = Time.realtimeSinceStartup;
            _runner = new GameObject(nameof(CameraCaptureEncoder)).AddComponent<CaptureRunner>();
            _runner.StartCoroutine(CaptureLoop());
        }

        private IEnumerator CaptureLoop()
        {
            while (!_disposed)
            {
                yield return new WaitForEndOfFrame();
                // Dispose may have run while the coroutine waited for the frame end, and by then
                // the native objects are freed.
                if (_disposed) yield break;

                // Waits only while the scene is incomplete and the limit has not passed. With a 2
                // s limit and the last capture at t=10, a scene still incomplete at t=12 is
                // captured anyway. A time scale of 0 stops game time from advancing during the
                // wait.
                if (!_completeMethod() && Time.realtimeSinceStartup - _frameDueTime < _maximumAwaitDelaySeconds)
                {
                    IsWaitingCapture = true;
                    Time.timeScale = 0;
                    continue;
                }

                IsWaitingCapture = false;
                Time.timeScale = _timeScale;
                // A failed capture ends the loop but does not dispose the encoder; OnError lets
                // the owner react.
                try
                {
                    Capture();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    OnError();
                    yield break;
                }
                // Resetting the due time gives each frame its own full wait window.
                _frameDueTime = Time.realtimeSinceStartup;
            }
        }

        private void Capture()
        {
            // ReadPixels reads from the active render texture, so it is swapped in and the
            // previous one restored.
            var previous = RenderTexture.active;
            RenderTexture.active = RenderTexture;
            _readback.ReadPixels(new Rect(0, 0, RenderTexture.width, RenderTexture.height), 0, 0);
            _readback.Apply();
            RenderTexture.active = previous;

            if (_imageSequence)
                File.WriteAllBytes(Path.Combine(_outputPath, $"{_frameIndex:D6}.png"), _readback.EncodeToPNG());
            else
                EncodeFrame(_readback.GetRawTextureData());
            // The index is also the video pts. With a 1/frameRate time base at 30 fps, frame 45
            // sits at 1.5 s.
            _frameIndex++;
        }

        private void OpenVideo(VideoCodec videoCodec, int width, int height, int quality, int frameRate)
        {
            AVFormatContext* format = null;
            // With no format name given, FFmpeg chooses the container from the .mp4 file name.
            Check(ffmpeg.avformat_alloc_output_context2(&format, null, null, _outputPath));
            _format = format;

            // Both H.264 variants use the H.264 encoder; only H265 selects HEVC.
            var codec = ffmpeg.avcodec_find_encoder(videoCodec == VideoCodec.H265 ? AVCodecID.AV_CODEC_ID_HEVC : AVCodecID.AV_CODEC_ID_H264);
            if (codec == null) throw new InvalidOperationException($"No {videoCodec} encoder is available.");

            _stream = ffmpeg.avformat_new_stream(_format, null);
            _codec = ffmpeg.avcodec_alloc_context3(codec);
            _codec->width = width;
            _codec->height = height;
            _codec->time_base = new AVRational { num = 1, den = frameRate };
            _codec->framerate = new AVRational { num = frameRate, den = 1 };
            // Only H264_10Bit uses 10-bit samples. For the bit rate below, 1920x1080 at 30 fps and
            // quality 1 gives 3,110,400 bits per second.
            _codec->pix_fmt = videoCodec == VideoCodec.H264_10Bit ? AVPixelFormat.AV_PIX_FMT_YUV420P10LE : AVPixelFormat.AV_PIX_FMT_YUV420P;
            // Quality is a multiplier (1, 2 or 4) on a base of 0.05 bits per pixel per frame.
            _codec->bit_rate = (long)(width * (long)height * frameRate * 0.05 * Math.Max(1, quality));
            // Containers that want global headers need the encoder to write them into extradata
            // rather than into each keyframe.
            if ((_format->oformat->flags & ffmpeg.AVFMT_GLOBALHEADER) != 0)
                _codec->flags |= ffmpeg.AV_CODEC_FLAG_GLOBAL_HEADER;

            // The codec must be open before its parameters are copied to the stream, and the
            // output must be open before the header is written.
            Check(ffmpeg.avcodec_open2(_codec, codec, null));
            Check(ffmpeg.avcodec_parameters_from_context(_stream->codecpar, _codec));
            _stream->time_base = _codec->time_base;
            Check(ffmpeg.avio_open(&_format->pb, _outputPath, ffmpeg.AVIO_FLAG_WRITE));
            Check(ffmpeg.avformat_write_header(_format, null));

            _frame = ffmpeg.av_frame_alloc();
            _frame->format = (int)_codec->pix_fmt;
            _frame->width = width;
            _frame->height = height;
            // Allocates the planes that sws_scale writes into.
            Check(ffmpeg.av_frame_get_buffer(_frame, 0));
            _packet = ffmpeg.av_packet_alloc();
            _sws = ffmpeg.sws_getContext(width, height, AVPixelFormat.AV_PIX_FMT_RGBA, width, height, _codec->pix_fmt,
                ffmpeg.SWS_BILINEAR, null, null, null);
        }

        private void EncodeFrame(byte[] rgba)
        {
            int width = _codec->width, height = _codec->height;
            // Copies the buffers if the encoder still references them from the previous frame.
            Check(ffmpeg.av_frame_make_writable(_frame));
            fixed (byte* pixels = rgba)
            {
                // Texture rows run bottom-up; starting at the last row with a negative stride flips
                // the image upright.
                var source = new[] { pixels + (height - 1) * width * 4 };
                var sourceStride = new[] { -width * 4 };
                ffmpeg.sws_scale(_sws, source, sourceStride, 0, height, _frame->data.ToArray(), _frame->linesize.ToArray());
            }
            _frame->pts = _frameIndex;
            Send(_frame);
        }

        private void Send(AVFrame* frame)
        {
            // A null frame, as Dispose passes, puts the encoder into draining mode, and the loop
            // then ends on EOF.
            Check(ffmpeg.avcodec_send_frame(_codec, frame));
            while (true)
            {
                var result = ffmpeg.avcodec_receive_packet(_codec, _packet);
                // EAGAIN means the encoder needs more input before it can give another packet.
                if (result == ffmpeg.AVERROR(ffmpeg.EAGAIN) || result == ffmpeg.AVERROR_EOF) return;
                Check(result);
                // Writing the header may change the stream time base, so packet times are
                // converted from the codec's base.
                ffmpeg.av_packet_rescale_ts(_packet, _codec->time_base, _stream->time_base);
                _packet->stream_index = _stream->index;
                Check(ffmpeg.av_interleaved_write_frame(_format, _packet));
            }
        }

        private static void Check(int result)
        {
            if (result < 0) throw new InvalidOperationException($"FFmpeg error {result}");
        }

        /// <summary>
        /// Flushes and closes the video, hands the camera back its previous target and restores the
        /// time scale.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing.
            if (_disposed) return;
            _disposed = true;
            IsWaitingCapture = false;
            Time.timeScale = _timeScale;

            // _codec is set only on the video path, so an image sequence skips the native cleanup.
            if (_codec != null)
            {
                try
                {
                    // Flush and trailer errors are logged so the rest of the cleanup still runs.
                    Send(null);
                    Check(ffmpeg.av_write_trailer(_format));
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
                ffmpeg.avio_closep(&_format->pb);
                // The free calls take the address of a pointer, so each field is copied to a local
                // and then cleared.
                var frame = _frame; ffmpeg.av_frame_free(&frame); _frame = null;
                var packet = _packet; ffmpeg.av_packet_free(&packet); _packet = null;
                var codec = _codec; ffmpeg.avcodec_free_context(&codec); _codec = null;
                ffmpeg.sws_freeContext(_sws); _sws = null;
                ffmpeg.avformat_free_context(_format); _format = null;
            }

            // Unity's null check also covers a camera that has been destroyed.
            if (_camera != null) _camera.targetTexture = _previousTarget;
            if (_runner != null) UnityEngine.Object.Destroy(_runner.gameObject);
            RenderTexture.Release();
        }

        public void DeleteFile()
        {
            // For an image sequence the whole folder is deleted, with its contents.
            if (_imageSequence)
            {
                if (Directory.Exists(_outputPath)) Directory.Delete(_outputPath, true);
            }
            else if (File.Exists(_outputPath))
            {
                File.Delete(_outputPath);
            }
        }
    }
}

using System;
using UnityEngine;

namespace FFmpeg.AutoGen
{
    /// <summary>
    /// Starts capturing a camera into a video file (or an image sequence) at the given size, codec
    /// and frame rate.
    /// </summary>
    public interface ICameraCaptureCreator
    {
        /// <summary>
        /// A frame waits for completeMethod to answer true, but no longer than
        /// maximumAwaitDelaySeconds.
        /// </summary>
        ICameraCaptureEncoder Create(Camera camera, VideoCodec codec, int width, int height, int antiAliasing, int quality,
            int frameRate, float maximumAwaitDelaySeconds, Func<bool> completeMethod, string path, bool imageSequence);
    }
}

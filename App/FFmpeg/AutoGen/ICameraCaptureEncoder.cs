using System;
using UnityEngine;

namespace FFmpeg.AutoGen
{
    /// <summary>
    /// One running capture: the camera renders into RenderTexture and each frame is written out
    /// until the encoder is disposed.
    /// </summary>
    public interface ICameraCaptureEncoder : IDisposable
    {
        event Action OnError;

        RenderTexture RenderTexture { get; }
        /// <summary>
        /// True while the current frame waits for the scene to finish drawing.
        /// </summary>
        bool IsWaitingCapture { get; }

        /// <summary>
        /// Removes the written output; called after Dispose.
        /// </summary>
        void DeleteFile();
    }
}

// Stand-in for the Unity engine: SpriteRenderer, LineRenderer (they keep their values; bounds from their points
// or sprite) and the Video module's VideoPlayer (plays nothing: its clock advances with the frames).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A new VideoPlayer has no clip and reports a ten-second length at 30 frames per second,
    /// because length and frame rate fall back to AssumedLength and 30 when no clip is set.
    /// </summary>
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds => sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(transform, sprite.bounds);
    }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 1) }; // a new line has two points, as in Unity
        public int positionCount { get => m_Positions.Count; set { while (m_Positions.Count < value) m_Positions.Add(Vector3.zero); if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value); } }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0, 1, 1);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        /// <summary>
        /// This replaces the whole point list, so positionCount becomes the array's length; Unity's
        /// SetPositions keeps positionCount and sets only that many points.
        /// </summary>
        public void SetPositions(Vector3[] positions) { m_Positions = positions.ToList(); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, m_Positions.Count); m_Positions.CopyTo(0, positions, 0, n); return n; }
        /// <summary>
        /// Does nothing here: the points are left as they are, while Unity removes points that lie
        /// within the tolerance of the line.
        /// </summary>
        public void Simplify(float tolerance) { }
        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Count == 0) return new Bounds(transform.position, Vector3.zero);
                var pts = useWorldSpace ? m_Positions : m_Positions.Select(transform.TransformPoint).ToList();
                var b = new Bounds(pts[0], Vector3.zero);
                foreach (var p in pts) b.Encapsulate(p);
                return b;
            }
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public sealed class VideoClip : Object { public uint width { get; set; } public uint height { get; set; } public double length { get; set; } public double frameRate { get; set; } = 30; public ulong frameCount => (ulong)(length * frameRate); }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted, loopPointReached, started, seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => isPrepared && !isPlaying;
        /// <summary>Stand-in only: the length and frame rate the video is taken to have (there is no decoder here).</summary>
        public double AssumedLength { get; set; } = 10;
        public double time { get; set; }
        public long frame { get => (long)(time * frameRate); set => time = frameRate > 0 ? value / frameRate : 0; }
        public float frameRate => clip != null ? (float)clip.frameRate : 30f;
        public ulong frameCount => (ulong)(length * frameRate);
        public double length => clip != null ? clip.length : AssumedLength;
        public Texture texture => targetTexture;
        /// <summary>Pixel size of the source: the clip's, else the target texture's (there is no decoder here).</summary>
        public uint width => clip != null ? clip.width : targetTexture != null ? (uint)targetTexture.width : 0;
        public uint height => clip != null ? clip.height : targetTexture != null ? (uint)targetTexture.height : 0;
        /// <summary>
        /// Preparing finishes within the call, and prepareCompleted is raised before it returns;
        /// Unity prepares asynchronously and raises the event later.
        /// </summary>
        public void Prepare()
        {
            if (isPrepared) return;
            if (string.IsNullOrEmpty(url) && clip == null) { errorReceived?.Invoke(this, "No video source"); return; }
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
        public void Play() { Prepare(); if (!isPrepared) return; if (!isPlaying) { isPlaying = true; started?.Invoke(this); } }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; isPrepared = false; time = 0; }
        public void StepForward() => frame++;
        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
            if (time >= length)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) time = 0; else { time = length; isPlaying = false; }
            }
        }
    }
}

// Stand-in for the Unity engine: Screen (a headless window). Its size and full-screen mode are kept in PlayerPrefs under
// Unity's keys and read at start, as Unity keeps them for the next start.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public RefreshRate refreshRateRatio { get => new RefreshRate { numerator = (uint)refreshRate, denominator = 1 }; set => refreshRate = (int)System.Math.Round(value.value); }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public struct RefreshRate : System.IEquatable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public bool Equals(RefreshRate other) => (ulong)numerator * other.denominator == (ulong)other.numerator * denominator;
    }

    public sealed class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", ModeKey = "Screenmanager Fullscreen mode";
        static FullScreenMode s_Mode = FullScreenMode.Windowed;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get => s_Mode; set { s_Mode = value; Keep(); } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static Rect safeArea => new Rect(0, 0, width, height);
        /// <summary>
        /// Here this is the window size at a fixed 60 Hz; in windowed mode Unity gives the
        /// desktop's resolution and the display's refresh rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>The modes of the headless display, lowest first as Unity lists them.</summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1600, height = 900, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        /// <summary>
        /// Width and height change at once here, while Unity switches at the end of the frame. The
        /// bool is kept apart from fullScreenMode: this overload saves the mode unchanged, whereas
        /// in Unity the two follow each other.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; Keep(); }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        public static void SetResolution(int w, int h, FullScreenMode mode, int refreshRate) => SetResolution(w, h, mode);
        public static void SetResolution(int w, int h, FullScreenMode mode, RefreshRate refreshRate) => SetResolution(w, h, mode);

        static void Keep()
        {
            PlayerPrefs.SetInt(WidthKey, width);
            PlayerPrefs.SetInt(HeightKey, height);
            PlayerPrefs.SetInt(ModeKey, (int)s_Mode);
        }

        /// <summary>At start: the size and mode kept at an earlier start, else the defaults.</summary>
        internal static void ReadPlayerPrefs()
        {
            width = PlayerPrefs.GetInt(WidthKey, 1920);
            height = PlayerPrefs.GetInt(HeightKey, 1080);
            s_Mode = (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.Windowed);
        }
    }
}

// Stand-in for Unity's Screen, Resolution, FullScreenMode, QualitySettings, Cursor and CursorLockMode: a 1920x1080 full-screen display that holds what is set.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public enum CursorLockMode { None, Locked, Confined }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        static Screen() => StandInPlayerLoop.OnReset += () => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; private set; } = true;

        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        };

        /// <summary>
        /// Width, height and fullScreen change at once here; in Unity the switch happens only when
        /// the current frame ends, so the old size still reads until then.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public static class QualitySettings
    {
        static QualitySettings() => StandInPlayerLoop.OnReset += () => vSyncCount = 1;

        public static int vSyncCount { get; set; } = 1;
    }

    public static class Cursor
    {
        static Cursor() => StandInPlayerLoop.OnReset += () => { visible = true; lockState = CursorLockMode.None; };

        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}

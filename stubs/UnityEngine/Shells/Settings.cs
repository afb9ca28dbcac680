// Stands in for Unity's engine API: QualitySettings, RenderSettings and ScreenCapture; settings are kept, and a screenshot of the blank screen is written as a PNG under the data folder.
using System.IO;

namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int s_level = 2;

        public static int vSyncCount { get; set; }
        public static int shadowCascades { get; set; }
        public static float shadowDistance { get; set; }
        public static ShadowResolution shadowResolution { get; set; }

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index)
        {
            s_level = index;
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            Texture2D screen = new Texture2D(Screen.width, Screen.height);
            screen.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0, false);
            File.WriteAllBytes(path, screen.EncodeToPNG());
        }
    }
}

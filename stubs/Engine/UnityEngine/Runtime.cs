// Stand-in for Unity's runtime services the scripts call: Time, Debug (to the console),
// Application, Input (state set by the host), Camera, LayerMask, WaitForSeconds and Resources,
// which reads the Resources folder (Assets/Resources under the working directory, or the folder
// named by RESOURCES_ROOT).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        public static bool isBatchMode
        {
            get { return Environment.GetCommandLineArgs().Contains("-batchmode"); }
        }

        public static void Quit()
        {
            Environment.Exit(0);
        }
    }

    public static class Input
    {
        static bool middleButton;
        static float mouseX, mouseY, scrollWheel;

        internal static void Set(bool middle, float x, float y, float scroll)
        {
            middleButton = middle;
            mouseX = x;
            mouseY = y;
            scrollWheel = scroll;
        }

        public static bool GetMouseButton(int button)
        {
            // Only the middle button (2) can read as held in this stub, while Unity also reports
            // the left and right buttons.
            return button == 2 && middleButton;
        }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X":
                    return mouseX;
                case "Mouse Y":
                    return mouseY;
                case "Mouse ScrollWheel":
                    return scrollWheel;
            }
            // In this stub an axis name other than these three gives 0, where Unity throws an
            // ArgumentException for an axis that is not set up.
            return 0f;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first active, enabled camera of the scene.
        /// </summary>
        public static Camera main
        {
            // Takes the first enabled camera on an active object, without the MainCamera tag check
            // that Unity's Camera.main requires.
            get { return EngineHost.ActiveObjects().Select(gameObject => gameObject.GetComponent<Camera>()).FirstOrDefault(camera => camera != null && camera.enabled); }
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(builtInLayers, layerName);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    /// <summary>
    /// Paths have no extension: .json and .txt load as TextAsset, .png and .jpg as Texture2D; a
    /// missing asset gives null.
    /// </summary>
    public static class Resources
    {
        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("RESOURCES_ROOT");
                return string.IsNullOrEmpty(root) ? Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources") : root;
            }
        }

        public static Object Load(string path)
        {
            string file = new[] { ".json", ".txt", ".png", ".jpg" }.Select(extension => Path.Combine(Root, path + extension)).FirstOrDefault(File.Exists);
            return file == null ? null : LoadFile(file);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder))
            {
                return new T[0];
            }
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal).Select(LoadFile).OfType<T>().ToArray();
        }

        static Object LoadFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json":
                case ".txt":
                    return new TextAsset(File.ReadAllText(file)) { name = name };
                case ".png":
                case ".jpg":
                    return Texture2D.Decode(File.ReadAllBytes(file), name);
            }
            return null;
        }
    }
}

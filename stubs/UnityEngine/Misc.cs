// Stand-in for the rest of the UnityEngine surface the scripts use: Time, Screen, Random, Application, Debug, SystemInfo,
// the attributes, Camera, SpriteRenderer, Sprite, AudioSource and Gizmos. Audio and sprites hold their state only.
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        /// <summary>
        /// Applies the size at once and ignores fullscreen, where Unity switches only after the
        /// current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        /// <summary>
        /// A seed gives System.Random's sequence, not the numbers Unity's generator gives for that
        /// seed.
        /// </summary>
        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive >= maxExclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;

        public static string version =>
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "1.0";

        public static string identifier => Assembly.GetEntryAssembly()?.GetName().Name;

        /// <summary>
        /// Settable here and defaulting to the working directory, where Unity's is read-only and
        /// set per platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Environment.CurrentDirectory;

        /// <summary>
        /// The process's UI culture as a SystemLanguage (de_DE gives German); Unknown when it names none.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? "Unknown" :
                CultureInfo.GetCultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName, out SystemLanguage l)
                ? l : SystemLanguage.Unknown;

        /// <summary>
        /// Unity closes the player here; this only sets Engine.QuitRequested.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;

        public static void Log(object message, Object context = null) => Console.Error.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) => Console.Error.WriteLine("Exception: " + exception);
        public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unlike Unity's hardware-based ID, this is the lowercase hex SHA-1 of the machine name.
        /// </summary>
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese,
        Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak,
        Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional,
        Unknown
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type;

        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float orthographicSize = 5;

        /// <summary>
        /// The first active camera of the loaded scenes.
        /// </summary>
        public static Camera main
        {
            get
            {
                // Unity's main camera must also carry the MainCamera tag; this takes the first
                // enabled camera in an active hierarchy, by scene and then root order.
                foreach (var scene in Engine.loadedScenes)
                    foreach (var root in scene.roots)
                        foreach (var camera in root.GetComponentsInChildren<Camera>())
                            if (camera.enabled)
                                return camera;
                return null;
            }
        }

        /// <summary>
        /// A plain orthographic mapping: the screen's height spans twice orthographicSize, centred on the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * orthographicSize / Screen.height;
            var p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class AudioSource : Behaviour
    {
        public float time;
        public bool loop;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// No sound plays, and isPlaying never turns false again, unlike Unity, where it does once
        /// a non-looping clip ends.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            time = 0;
        }
    }
}

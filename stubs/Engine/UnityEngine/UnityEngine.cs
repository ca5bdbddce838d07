// Stand-in for the parts of UnityEngine that LavaNet calls (the engine itself is not rebuilt):
// console logging, the running program's version, a few Mathf helpers, the frame clock that the
// host's frame loop sets, and the attributes the code carries.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// The version of the running program, as the engine reports the built game's version.
        /// </summary>
        public static string version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString() ?? string.Empty;
    }

    public static class Mathf
    {
        /// <summary>
        /// Halves round to the even neighbour, as the engine does.
        /// </summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);

        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static float Pow(float f, float p) => MathF.Pow(f, p);

        public static float Max(float a, float b) => a > b ? a : b;

        public static int Min(int a, int b) => a < b ? a : b;
    }

    /// <summary>
    /// The frame clock. The engine advances it every frame; here the host's frame loop sets it.
    /// </summary>
    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

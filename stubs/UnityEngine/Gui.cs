// Stand-in for UnityEngine's immediate-mode GUI (GUILayout, GUIStyle), whose drawing can be read back
// and whose buttons the host can press, and for UnityEngine.Profiling with the process's own figures.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }

        public string kind { get; }
        public float value { get; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUILayout
    {
        static readonly List<string> drawnNow = new List<string>();
        static readonly HashSet<string> pressed = new HashSet<string>();

        /// <summary>
        /// The host's part: what the last GUI pass drew, one line an element ("Button:Debug").
        /// </summary>
        public static IReadOnlyList<string> drawn { get; private set; } = new string[0];

        /// <summary>
        /// The host's part: a click on the button of that text, seen by the next GUI pass.
        /// </summary>
        public static void Press(string text)
        {
            pressed.Add(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            drawnNow.Add("Button:" + text);
            return pressed.Remove(text);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            drawnNow.Add("Label:" + text);
        }

        public static void BeginVertical(string style, params GUILayoutOption[] options)
        {
            drawnNow.Add("BeginVertical:" + style);
        }

        public static void EndVertical()
        {
            drawnNow.Add("EndVertical");
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);

        internal static void BeginPass()
        {
            drawnNow.Clear();
        }

        internal static void EndPass()
        {
            drawn = drawnNow.ToArray();
        }

        internal static void Reset()
        {
            drawnNow.Clear();
            pressed.Clear();
            drawn = new string[0];
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>
    /// Unity's memory figures, read from this process: the managed heap for Mono's, and the process's
    /// virtual and resident memory for the engine's totals.
    /// </summary>
    public static class Profiler
    {
        public static long GetMonoHeapSizeLong() => Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GC.GetTotalMemory(false));
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static uint GetTempAllocatorSize() => (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().FragmentedBytes);
        public static long GetTotalReservedMemoryLong() => Process.GetCurrentProcess().VirtualMemorySize64;
        public static long GetTotalAllocatedMemoryLong() => Process.GetCurrentProcess().WorkingSet64;
        public static long GetTotalUnusedReservedMemoryLong() => GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong();
    }

    public class Recorder
    {
        internal Recorder(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public class Sampler
    {
        public string name { get; protected set; }

        public Recorder GetRecorder()
        {
            return new Recorder(name);
        }
    }

    public sealed class CustomSampler : Sampler
    {
        public static CustomSampler Create(string name)
        {
            return new CustomSampler { name = name };
        }
    }
}

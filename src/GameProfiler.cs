/*
 * Draws a Debug button on screen. When toggled on, it shows a box of Mono heap and total memory
 * figures from the Unity Profiler, read again on every GUI pass and shown in megabytes.
 */
using UnityEngine;
using UnityEngine.Profiling;


public class GameProfiler : MonoBehaviour
{
    private bool display;
    private CustomSampler sampler;
    void Awake()
    {
        // Keeps this component's GameObject alive across scene loads, so the panel stays
        // available.
        DontDestroyOnLoad(this);
        sampler = CustomSampler.Create("Sampler");
    }

    void Start()
    {

    }

    void OnGUI()
    {
        sampler.GetRecorder();

        if (GUILayout.Button("Debug", GUILayout.Width(100), GUILayout.Height(60)))
        {
            display = !display;
        }

        // While the panel is hidden, only the toggle button is drawn.
        if (!display) return;
        GUILayout.BeginVertical("Box");
        GUIStyle text = new GUIStyle();
        text.fontSize = 32;
        text.normal.textColor = Color.white;
        GUILayout.Label("MonoHeapSize:" + ToBinaryString(Profiler.GetMonoHeapSizeLong()), text);
        GUILayout.Label("MonoUsedSize:" + ToBinaryString(Profiler.GetMonoUsedSizeLong()), text);
        GUILayout.Label("TempAllocatorSize:" + ToBinaryString(Profiler.GetTempAllocatorSize()), text);
        GUILayout.Label("TotalReservedMemory:" + ToBinaryString(Profiler.GetTotalReservedMemoryLong()), text);
        GUILayout.Label("TotalAllocatedMemory:" + ToBinaryString(Profiler.GetTotalAllocatedMemoryLong()), text);
        GUILayout.Label("TotalUnusedReservedMemory:" + ToBinaryString(Profiler.GetTotalUnusedReservedMemoryLong()), text);
        GUILayout.EndVertical();
    }

    private string ToBinaryString(long size)
    {
        // Divides by 1024 twice and keeps two decimals, so 5,242,880 bytes gives "5.00M".
        return (size / 1024f / 1024f).ToString("F2") + "M";
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean engine and empty PlayerPrefs, and sees what the scripts log.
/// </summary>
public abstract class EngineTest
{
    protected readonly List<string> logs = new List<string>();

    protected EngineTest()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        UniClipboard.SetText("");
        Application.logMessageReceived += (text, stack, type) => logs.Add(type + ": " + text);
    }

    protected static void Frames(int count, float deltaTime = 1f / 60)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame(deltaTime);
        }
    }

    /// <summary>
    /// xunit runs each test under a SynchronizationContext of its own; a first frame puts the main
    /// thread's in its place, so that awaits and web requests finish in frames, as in Unity.
    /// </summary>
    protected static void OnMainThread()
    {
        Host.Frame();
    }

    /// <summary>
    /// Runs frames until the condition holds, for at most ten seconds of real time.
    /// </summary>
    protected static void FramesUntil(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Host.Frame();
            System.Threading.Thread.Sleep(1);
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Blocks.Audio;
using Blocks.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AudioTests : EngineTest
{
    readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    public AudioTests()
    {
        foreach (var name in new[] { "theme", "battle", "click" })
        {
            var wrapper = ScriptableObject.CreateInstance<AudioWrapper>();
            // 44100 samples at 44100 Hz on one channel, so each clip lasts one second.
            clips[name] = AudioClip.Create(name, 44100, 1, 44100, false);
            wrapper.clips.Add(clips[name]);
            Resources.Add("Audio/" + name, wrapper);
        }
    }

    /// <summary>
    /// Read afresh on each use because the manager adds sources as sounds play.
    /// </summary>
    static AudioSource[] Sources => AudioManager.I.gameObject.GetComponents<AudioSource>();
    static AudioSource Music => Sources[0];

    [Fact]
    public void PlayMusicLoadsTheWrapperAndLoopsItsClip()
    {
        AudioManager.I.PlayMusic("theme");
        Assert.Same(clips["theme"], Music.clip);
        Frames(300);
        Assert.True(Music.isPlaying && Music.loop);
    }

    [Fact]
    public void MusicWithoutCoverIgnoresTheClipAlreadyPlaying()
    {
        AudioManager.I.PlayMusic("theme");
        // With the second argument false, replaying the same clip leaves the volume at 1. With it
        // true, the same clip is faded again, so the volume drops within three frames.
        AudioManager.I.PlayMusic("theme", false, true);
        Frames(3);
        Assert.Equal(1, Music.volume);
        AudioManager.I.PlayMusic("theme", true, true);
        Frames(3);
        Assert.True(Music.volume < 1);
    }

    [Fact]
    public void FadeSwitchesTheClipHalfwayAndReturnsToTheSavedVolume()
    {
        AudioManager.I.GlobalMusicVolume = 0.6f;
        AudioManager.I.PlayMusic("theme");
        AudioManager.I.PlayMusic("battle", true, true);
        var volumes = new List<float>();
        // Frames 1 to 29 are sampled: the clip must still be theme through frame 14 and must be
        // battle from frame 15 on.
        for (int frame = 1; frame < 30; frame++)
        {
            Frames(1);
            volumes.Add(Music.volume);
            Assert.Same(frame < 15 ? clips["theme"] : clips["battle"], Music.clip);
        }
        Assert.All(volumes, volume => Assert.InRange(volume, 0, 1));
        // volumes[13] is frame 14, the last theme frame, where the fade-out must reach silence
        // before the switch. volumes.Last() is frame 29, back at the 0.6 set above.
        Assert.Equal(0, volumes[13]);
        Assert.Equal(0.6f, volumes.Last());
    }

    [Fact]
    public void LayerZeroReusesIdleSourcesAndOtherLayersDropUnlessUseLast()
    {
        AudioManager.I.PlaySound("click");
        AudioManager.I.PlaySound("click");
        // The music source plus two click sources: the second click gets a new source because the
        // first is still playing.
        Assert.Equal(3, Sources.Length);
        // The 61 frames are meant to outlast the one-second clicks, so the third click reuses a
        // finished source and the count stays at 3.
        Frames(61);
        AudioManager.I.PlaySound("click");
        Assert.Equal(3, Sources.Length);

        // Layer 1 adds one source for theme. Battle on the same layer is then dropped while theme
        // holds it, unless the third argument is true.
        AudioManager.I.PlaySound("theme", 1);
        AudioManager.I.PlaySound("battle", 1);
        var layer = Sources.Last();
        Assert.Same(clips["theme"], layer.clip);
        AudioManager.I.PlaySound("battle", 1, true);
        Assert.Same(clips["battle"], layer.clip);
        Assert.Equal(4, Sources.Length);
        AudioManager.I.GlobalSoundVolume = 0.2f;
        Assert.Equal(0.2f, layer.volume);
    }

    [Fact]
    public void StopAllStopsMusicAndSounds()
    {
        AudioManager.I.PlayMusic("theme");
        AudioManager.I.PlaySound("click");
        AudioManager.I.StopAll();
        Assert.DoesNotContain(Sources, s => s.isPlaying);
    }

    [Fact]
    public void VolumesAreSavedAndANewManagerStartsWithThem()
    {
        AudioManager.I.GlobalMusicVolume = 0.3f;
        AudioManager.I.GlobalSoundVolume = 0.6f;
        // The new manager brought up by Host.Reset must read both volumes back and apply the music
        // volume to its source at once.
        Host.Reset();
        Assert.Equal(0.3f, AudioManager.I.GlobalMusicVolume);
        Assert.Equal(0.3f, Music.volume);
        Assert.Equal(0.6f, AudioManager.I.GlobalSoundVolume);
    }

    [Fact]
    public void AManagerInAReloadedSceneLeavesTheKeptOneInCharge()
    {
        var kept = new GameObject("Audio").AddComponent<AudioManager>();
        kept.PlayMusic("theme");
        SceneManager.LoadScene("Main");
        Frames(1);
        // The second manager, made after the reload, must be destroyed. The check again == null
        // holds for a destroyed object through UnityEngine.Object's equality.
        var again = new GameObject("Audio").AddComponent<AudioManager>();
        Frames(1);
        Assert.Same(kept, AudioManager.I);
        Assert.True(again == null && Music.isPlaying);
    }

    [Fact]
    public void AnUnknownNameLogsAnErrorAndPlaysNothing()
    {
        AudioManager.I.PlayMusic("missing");
        AudioManager.I.PlaySound("missing");
        Assert.Equal(2, logs.Count(l => l == "Error: Cannot Load AudioClip named :missing"));
        Assert.DoesNotContain(Sources, s => s.isPlaying);
    }

    [Fact]
    public void WrapperIsAvailableWithOneClipAndPicksAmongSeveral()
    {
        var wrapper = ScriptableObject.CreateInstance<AudioWrapper>();
        // An empty list and a list holding only null both count as unavailable.
        Assert.False(wrapper.Avaiable());
        wrapper.clips.Add(null);
        Assert.False(wrapper.Avaiable());
        wrapper.clips[0] = clips["theme"];
        Assert.True(wrapper.Avaiable());
        Assert.Same(clips["theme"], wrapper.GetClip());
        wrapper.clips.Add(clips["battle"]);
        // If picks were even, 50 draws would all land on one clip with a chance of 2 in 2^50, so
        // one distinct result means no real choice.
        var picked = Enumerable.Range(0, 50).Select(i => wrapper.GetClip()).Distinct().ToArray();
        Assert.Equal(2, picked.Length);
    }
}

public class TimerTests : EngineTest
{
    [Fact]
    public void AfterFuncCallsOnceInTheFirstFrameAtOrAfterTheDelay()
    {
        var calls = new List<(float, int)>();
        Timer.AfterFunc(1, n => calls.Add((Time.time, n)));
        // Three quarter-second frames end at 0.75, short of the 1 s delay. The fourth frame lands
        // on 1.0 and must call once with n = 0; the next seven frames add nothing.
        Frames(3, 0.25f);
        Assert.Empty(calls);
        Frames(8, 0.25f);
        Assert.Equal(new[] { (1f, 0) }, calls);
    }

    [Fact]
    public void RepeatFuncCallsTimesTimesAnIntervalApart()
    {
        var calls = new List<(float, int)>();
        Timer.RepeatFunc(0.5f, 1, 3, n => calls.Add((Time.time, n)));
        Frames(20, 0.25f);
        Assert.Equal(new[] { (0.5f, 0), (1.5f, 1), (2.5f, 2) }, calls);
    }

    [Fact]
    public void RepeatForeverUntilStopAndStopBeforeTheTimeMeansNoCall()
    {
        int calls = 0, never = 0;
        var forever = Timer.RepeatFunc(0, 1, -1, n => calls = n + 1);
        Timer.AfterFunc(1, n => never++).Stop();
        Frames(40, 0.25f);
        forever.Stop();
        Frames(20, 0.25f);
        // Forty quarter-second frames end at time 10, so calls due at 0, 1, …, 10 s give eleven
        // calls, the last with n = 10. The twenty frames after Stop add none.
        Assert.Equal(11, calls);
        Assert.Equal(0, never);
    }

    [Fact]
    public void ARepeatOutlivesAStallAndACallbackMayStopItsOwnTimerOrAnother()
    {
        var calls = new List<(float, int)>();
        Timer self = null;
        self = Timer.RepeatFunc(0, 1, -1, n =>
        {
            calls.Add((Time.time, n));
            if (n == 3) self.Stop();
        });
        var other = Timer.AfterFunc(2, n => calls.Add((-1, n)));
        Timer.AfterFunc(2, n => other.Stop());
        Frames(1, 0.25f);
        // One 3 s frame jumps from 0.25 to 3.25. The stalled repeat calls once there, not once per
        // missed second, then at 3.5, and a full interval later at 4.25, where n = 3 stops it.
        Frames(1, 3f);
        Frames(12, 0.25f);
        // No entry with -1 appears: other and its stopper are both due at 2, and the stop made in
        // that same stalled frame must keep other from firing.
        Assert.Equal(new[] { (0.25f, 0), (3.25f, 1), (3.5f, 2), (4.25f, 3) }, calls);
        Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
        // Reads TimerCenter's private timers collection by reflection. Every timer here has ended
        // or been stopped, so none may be left.
        Assert.Empty((IEnumerable)typeof(TimerCenter).GetField("timers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(TimerCenter.I));
    }

    public class Probe : MonoBehaviour
    {
        public bool fired, seenInSameFrame;

        void Update() => seenInSameFrame |= fired;
    }

    [Fact]
    public void TimersFireBeforeOtherScriptsUpdate()
    {
        var probe = new GameObject("Probe").AddComponent<Probe>();
        Timer.AfterFunc(0.5f, n => probe.fired = true);
        // A single half-second frame reaches the 0.5 s delay, so the callback and Probe's Update
        // run in the same frame.
        Frames(1, 0.5f);
        Assert.True(probe.seenInSameFrame);
    }

    public class Starter : MonoBehaviour
    {
        public readonly List<float> ticks = new List<float>();

        void Start() => CoroutineManager.I.StartCoroutine(Tick());

        IEnumerator Tick()
        {
            while (true)
            {
                ticks.Add(Time.time);
                yield return null;
            }
        }
    }

    [Fact]
    public void ACoroutineStartedInAFrameGoesOnInTheNextOne()
    {
        var starter = new GameObject("Starter").AddComponent<Starter>();
        Frames(4, 0.125f);
        // Start runs in the first frame at 0.125 and the coroutine ticks there at once, then once
        // in each later frame, so four frames give four ticks.
        Assert.Equal(new[] { 0.125f, 0.25f, 0.375f, 0.5f }, starter.ticks);
    }

    [Fact]
    public void CoroutineManagerRunsToTheEndAcrossASceneLoad()
    {
        var steps = new List<string>();
        IEnumerator Routine()
        {
            steps.Add("start");
            yield return null;
            steps.Add("next frame");
            yield return new WaitForSeconds(1);
            steps.Add("a second later");
        }
        var manager = CoroutineManager.I;
        manager.StartCoroutine(Routine());
        Assert.Equal(new[] { "start" }, steps);
        Frames(1, 0.25f);
        Assert.Equal(2, steps.Count);
        SceneManager.LoadScene("Next");
        // WaitForSeconds began at 0.25, so the frames up to 1.0 are not enough; the next frame
        // reaches 1.25.
        Frames(3, 0.25f);
        Assert.Equal(2, steps.Count);
        Frames(1, 0.25f);
        Assert.Equal("a second later", steps.Last());
        Assert.Same(manager, CoroutineManager.I);
    }
}

// Plays the host's part: builds a small scene the way the engine would load one, runs frames and calls
// a few of the scripts' jobs, printing what each did.
using System;
using Blocks.Audio;
using Blocks.Core;
using Blocks.UI;
using UnityEngine;

public class DemoView : UIBaseView
{
    public override void UpdateView()
    {
        Console.WriteLine("DemoView updated");
    }
}

public static class Example
{
    public static void Main()
    {
        // Starts from an empty engine with Time.time at 0, so no object or asset from before can
        // be found by the loads below.
        Host.Reset();

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(UICanvas));
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);

        var setting = ScriptableObject.CreateInstance<UISetting>();
        // The fader below names this clip, so each of its fades takes 10 frames.
        setting.uiFadeClips = new[] { new UIFadeClip { clipName = "fade", frames = 10 } };
        Resources.Add("UISetting", setting);

        var prefab = new GameObject("DemoView", typeof(RectTransform));
        // Kept inactive so that the engine never sends Awake or OnEnable to the prefab's own
        // components.
        prefab.SetActive(false);
        prefab.AddComponent<DemoView>();
        prefab.AddComponent<UIFader>().clipName = "fade";
        Resources.Add("DemoView", prefab);

        var click = ScriptableObject.CreateInstance<AudioWrapper>();
        // 22050 samples at 44100 Hz make a clip 0.5 s long, the length printed below.
        click.clips.Add(AudioClip.Create("click", 22050, 1, 44100, false));
        Resources.Add("Audio/click", click);

        var view = UIManager.OpenView("DemoView");
        Console.WriteLine("view opened: " + view.name + " under " + view.transform.parent.name + ", active " + view.isActiveAndEnabled);
        UIManager.UpdateView("DemoView");
        // Ten frames for the clip's ten: UIFader's coroutine sets alpha to i/10 after its i-th
        // frame, so alpha reaches 1 on the tenth.
        for (int i = 0; i < 10; i++)
        {
            Host.Frame();
        }
        Console.WriteLine("faded in: alpha " + view.GetComponent<CanvasGroup>().alpha);
        UIManager.CloseView("DemoView");
        Console.WriteLine("closing, still active while it fades: " + view.isActiveAndEnabled);
        for (int i = 0; i < 10; i++)
        {
            Host.Frame();
        }
        Console.WriteLine("view closed: active " + view.isActiveAndEnabled + ", alpha " + view.GetComponent<CanvasGroup>().alpha);

        AudioManager.I.PlaySound("click");
        foreach (var source in AudioManager.I.gameObject.GetComponents<AudioSource>())
        {
            if (source.isPlaying)
            {
                Console.WriteLine("sound playing on clip " + source.clip.name + " (" + source.clip.length + " s)");
            }
        }

        // firedAt stays -1 until the callback runs, so the loop keeps running 0.1 s frames until
        // the timer fires.
        float askedAt = Time.time, firedAt = -1;
        Timer.AfterFunc(0.5f, n => firedAt = Time.time);
        while (firedAt < 0)
        {
            Host.Frame(0.1f);
        }
        Console.WriteLine("timer called back " + (firedAt - askedAt).ToString("F2") + " s after Timer.AfterFunc(0.5f)");
    }
}

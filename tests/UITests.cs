/*
 * Tests for Blocks.UI, using helpers from EngineTest such as Frames and logs. The constructor
 * builds a canvas carrying UICanvas and registers a UISetting with fade clips. Views are built
 * from inactive prefabs added to Resources under their names, then driven through UIManager by
 * name, type or instance. Recorder listeners log lifecycle calls into one shared list so their
 * order can be asserted. Further tests cover UICanvas pooling, fade-clip lookup and the layout
 * size helpers.
 */
using System.Collections.Generic;
using System.Linq;
using Blocks.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Appends "label.Method" to a static list shared by every instance, so calls from different
/// objects interleave in one observable order.
/// </summary>
public class Recorder : MonoBehaviour, IUIBehaviour
{
    public static readonly List<string> calls = new List<string>();
    public string label;

    public void OnCreate() => calls.Add(label + ".OnCreate");
    public void OnOpen() => calls.Add(label + ".OnOpen");
    public void OnClose() => calls.Add(label + ".OnClose");
    public void OnDestroy() => calls.Add(label + ".OnDestroy");
}

public class ShopView : UIBaseView
{
    public int updates;

    public override void UpdateView() => updates++;
}

public class PartView : UIBehavior
{
}

public class UITests : EngineTest
{
    GameObject canvas;

    public UITests()
    {
        // The list is static and outlives each test instance, so it is emptied before every test.
        Recorder.calls.Clear();
        canvas = new GameObject("Canvas", typeof(RectTransform), typeof(UICanvas));
        var setting = ScriptableObject.CreateInstance<UISetting>();
        // Two clips share the name "fade" with a null between them; the clip lookup test expects 4
        // frames, so the first clip of a name is the one kept.
        setting.uiFadeClips = new[] { new UIFadeClip { clipName = "fade", frames = 4 }, null, new UIFadeClip { clipName = "fade", frames = 9 } };
        Resources.Add("UISetting", setting);
    }

    /// <summary>
    /// Builds the prefab inactive, sets pushStack, adds a UIFader when a clip name is given, and
    /// registers it in Resources under name.
    /// </summary>
    static GameObject Prefab<T>(string name, bool push = false, string fade = null) where T : UIBaseView
    {
        var prefab = new GameObject(name, typeof(RectTransform));
        prefab.SetActive(false);
        prefab.AddComponent<T>().pushStack = push;
        if (fade != null)
        {
            prefab.AddComponent<UIFader>().clipName = fade;
        }
        Resources.Add(name, prefab);
        return prefab;
    }

    [Fact]
    public void OpenViewBuildsFromResourcesUnderTheRootCanvasAndCloseViewFadesItOut()
    {
        Prefab<ShopView>("ShopView", fade: "fade");

        var view = UIManager.OpenView("ShopView");
        Assert.Same(canvas.transform, view.transform.parent);
        Assert.True(view.isActiveAndEnabled);
        // Alpha starts at 0 and reaches 1 after 4 frames, matching the 4-frame "fade" clip.
        Assert.Equal(0, view.GetComponent<CanvasGroup>().alpha);
        Frames(4);
        Assert.Equal(1, view.GetComponent<CanvasGroup>().alpha);
        Assert.Same(view, UIManager.OpenView("ShopView"));

        UIManager.CloseView("ShopView");
        // Closing fades out over the same 4 frames: the view stays active through 3 and is
        // deactivated on the 4th, with alpha back at 0.
        Frames(3);
        Assert.True(view.isActiveAndEnabled);
        Frames(1);
        Assert.False(view.gameObject.activeSelf);
        Assert.Equal(0, view.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void LifecycleReachesChildUIBehavioursFirstThenListenersAndOnDestroyOnlyListeners()
    {
        var prefab = Prefab<ShopView>("ShopView");
        var part = new GameObject("Part", typeof(RectTransform));
        part.transform.SetParent(prefab.transform);
        part.AddComponent<PartView>().listeners = new IUIBehaviour[] { Listener(part, "part") };
        prefab.GetComponent<ShopView>().listeners = new IUIBehaviour[] { Listener(prefab, "view") };

        var view = UIManager.OpenView("ShopView");
        // The second open of an already open view reuses it and repeats OnOpen without another
        // OnCreate.
        UIManager.OpenView("ShopView");
        UIManager.CloseView(view);
        // On each lifecycle call the child PartView's listeners run before the view's own.
        Assert.Equal(new[] { "part.OnCreate", "view.OnCreate", "part.OnOpen", "view.OnOpen", "part.OnOpen", "view.OnOpen", "part.OnClose", "view.OnClose" }, Recorder.calls);

        Recorder.calls.Clear();
        view.OnDestroy();
        // OnDestroy reaches only the view's own listener, not the child part's.
        Assert.Equal(new[] { "view.OnDestroy" }, Recorder.calls);
    }

    static Recorder Listener(GameObject go, string label)
    {
        var recorder = go.AddComponent<Recorder>();
        recorder.label = label;
        return recorder;
    }

    [Fact]
    public void OpenViewOfTypeUpdateViewAndBackFollowTheStack()
    {
        Prefab<ShopView>("ShopView", push: true);
        var first = UIManager.OpenView<ShopView>();
        UIManager.UpdateView("ShopView");
        Assert.Equal(1, first.updates);

        var other = new GameObject("BagView", typeof(RectTransform));
        other.SetActive(false);
        other.AddComponent<ShopView>().pushStack = true;
        Resources.Add("BagView", other);
        var second = UIManager.OpenView("BagView");
        // Both views use pushStack, so BagView goes on top of ShopView; opening it twice is
        // expected to leave a single entry.
        UIManager.OpenView("BagView");
        UIManager.CloseView(first);
        UIManager.UpdateView("ShopView");
        // After CloseView, UpdateView by name no longer reaches the closed view, so the count
        // stays at 1.
        Assert.Equal(1, first.updates);

        // Back returns to the closed ShopView below, reactivating it and hiding BagView.
        Assert.Same(first, UIManager.Back());
        Assert.False(second.gameObject.activeSelf);
        Assert.True(first.gameObject.activeSelf);
    }

    [Fact]
    public void UnknownViewLogsAndSceneLoadDropsTheOldViews()
    {
        Assert.Null(UIManager.OpenView("Missing"));
        // An unknown name returns null and logs this exact warning.
        Assert.Contains("Warning: Not find view named:Missing", logs);

        Prefab<ShopView>("ShopView");
        var old = UIManager.OpenView("ShopView");
        SceneManager.LoadScene("Next");
        Frames(1);
        var root = new GameObject("Root", typeof(RectTransform), typeof(Canvas));
        var fresh = UIManager.OpenView("ShopView");
        // The old view was destroyed by the scene load, which Unity's == null overload detects.
        Assert.True(old == null);
        Assert.NotSame(old, fresh);
        // The fresh view is parented under the new object carrying a Canvas.
        Assert.Same(root.transform, fresh.transform.parent);
    }

    [Fact]
    public void CanvasPoolFindsCreatesAndCachesByName()
    {
        var ui = canvas.GetComponent<UICanvas>();
        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.SetActive(false);
        panel.AddComponent<Image>();
        Resources.Add("Panel", panel);

        // FindOrCreate instantiates an inactive copy the first time (found false) and returns the
        // same one afterwards (found true).
        var made = ui.FindOrCreate<Image>("Panel", out bool found);
        Assert.False(found);
        Assert.False(made.gameObject.activeSelf);
        Assert.Same(made, ui.FindOrCreate<Image>("Panel", out found));
        Assert.True(found);
        Assert.Same(made, ui.Find<Image>("Panel"));
        Assert.Equal(new[] { made.gameObject }, ui.FindAll());
        Assert.Equal(new[] { made }, ui.FindAll<Image>());

        // Each Cache call returns a new active copy, built from a template object that stays
        // inactive.
        var a = ui.Cache<Image>("Panel", out GameObject template);
        var b = ui.Cache<Image>("Panel", out _);
        Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf && !template.activeSelf);
        Assert.NotSame(a, b);
        ui.CleanCache("Panel");
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        // CleanCache deactivates the cached copies, and the next Cache call reuses one of them.
        var reused = ui.Cache<Image>("Panel", out _);
        Assert.True(reused == a || reused == b);
        Assert.True(reused.gameObject.activeSelf);

        Object.Destroy(made.gameObject);
        Object.Destroy(template);
        Frames(1);
        Assert.Empty(ui.FindAll());
        var remade = ui.FindOrCreate<Image>("Panel", out found);
        Assert.False(found);
        Assert.Same(remade, ui.Find<Image>("Panel"));
        ui.Cache<Image>("Panel", out GameObject newTemplate);
        // Once the template is destroyed, Cache builds a different template.
        Assert.True(newTemplate != null && newTemplate != template);

        Assert.Null(ui.Cache<Image>("Nothing", out _));
        Assert.Contains("Warning: Not find cacheable object named:Nothing", logs);
    }

    [Fact]
    public void UISettingRegistersTheFirstClipOfEachNameOnce()
    {
        // 4 rather than 9 shows the first "fade" clip is kept and the later duplicate ignored.
        Assert.Equal(4, UISetting.I.GetFadeClip("fade").frames);
        Assert.Null(UISetting.I.GetFadeClip("none"));
        Assert.Same(UISetting.I, UISetting.I);
    }

    [Fact]
    public void LayoutSizesTakeTheHighestPriorityThenTheLargestValue()
    {
        var root = new GameObject("Root", typeof(RectTransform));
        LayoutElement Element(int priority, float min, float preferred)
        {
            var child = new GameObject("Child", typeof(RectTransform));
            child.transform.SetParent(root.transform);
            var e = child.AddComponent<LayoutElement>();
            e.layoutPriority = priority;
            e.minWidth = min;
            e.preferredWidth = preferred;
            return e;
        }
        Element(0, 500, 800);
        Element(1, 30, 20);
        Element(1, 50, -1);
        Element(1, -1, 40);
        Element(2, 900, 900).enabled = false;
        Element(2, 900, 900).gameObject.SetActive(false);
        var rect = (RectTransform)root.transform;

        Assert.Equal(50, UILayoutUtily.GetChildrenMinSize(rect, 0));
        Assert.Equal(50, UILayoutUtily.GetChildrenPreferredSize(rect, 0));
        // A null transform gives 0.
        Assert.Equal(0, UILayoutUtily.GetChildrenPreferredWidth(null));
    }
}

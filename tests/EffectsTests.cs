/*
 * Drives ObjectEjector, ParticleManager, FlowLight, GameProfiler and the FlyTo text extension
 * frame by frame. It checks positions, active flags, materials and drawn GUI. EjectorTests gives
 * every test a layer with two samples, Coin weighted 1 and Gem weighted 10, plus a start point and
 * three 200-unit piles. Ejected icons are listed per sample in objActives and per target in
 * objHeaps, and collected or cleaned-up icons return to objPools. Tweens last 1 second on a linear
 * ease, so five 0.25-second frames settle them.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Blocks.Core;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EjectorTests : EngineTest
{
    readonly ObjectEjector ejector;
    readonly GameObject start, pileA, pileB, pileC;

    public EjectorTests()
    {
        // The layer is activated only at the end. Unity then wakes the ejector with its samples,
        // weights and children already set.
        var layer = new GameObject("Layer", typeof(RectTransform));
        layer.SetActive(false);
        ejector = layer.AddComponent<ObjectEjector>();
        ejector.samples = new[] { Child("Coin", 0, 0, 40), Child("Gem", 0, 0, 40) };
        ejector.weights = new[] { 1, 10 };
        ejector.ejectDuration = 1;
        ejector.ejectEase = Ease.Linear;
        start = Child("Start", -100, 0, 10);
        pileA = Child("PileA", 300, 0, 200);
        pileB = Child("PileB", -300, 0, 200);
        pileC = Child("PileC", 0, 300, 200);
        layer.SetActive(true);

        // Adds a square RectTransform child of the layer, centred at the given local position.
        GameObject Child(string name, float x, float y, float size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(layer.transform);
            go.transform.localPosition = new Vector3(x, y);
            ((RectTransform)go.transform).sizeDelta = new Vector2(size, size);
            return go;
        }
    }

    /// <summary>
    /// A pile is 200 units wide. The test counts an icon as on it when the icon lies within 80
    /// units of its centre on both axes.
    /// </summary>
    static bool Inside(GameObject icon, GameObject pile)
    {
        Vector3 offset = icon.transform.localPosition - pile.transform.localPosition;
        return Mathf.Abs(offset.x) <= 80 && Mathf.Abs(offset.y) <= 80;
    }

    /// <summary>
    /// Flattens the per-sample lists of objActives into every active icon.
    /// </summary>
    GameObject[] Icons => ejector.objActives.SelectMany(list => list).ToArray();

    [Fact]
    public void EjectFliesTheSampleThenCopiesFromTheStartIntoTheTargetOneAfterAnother()
    {
        // Four icons of sample 0. The first is the sample object itself, the rest are copies, all
        // parented to the ejector.
        ejector.Eject(start, pileA, 0.5f, 4, 0);
        var icons = Icons;
        Assert.Equal(4, icons.Length);
        Assert.Same(ejector.samples[0], icons[0]);
        Assert.All(icons, icon => Assert.True(icon.activeSelf && icon.transform.parent == ejector.transform));
        // At 0.25 s the first icon is still in flight and the last is still at the start. By 1.25
        // s every icon is on pileA.
        Frames(1, 0.25f);
        Assert.False(Inside(icons[0], pileA));
        Assert.True(new Vector3(-100, 0) == icons[3].transform.localPosition);
        Frames(4, 0.25f);
        Assert.All(icons, icon => Assert.True(Inside(icon, pileA)));
    }

    [Fact]
    public void ANearZeroDurationPlacesIconsAtOnce()
    {
        // The Vector3 start overload with a zero duration puts every icon on the pile without any
        // frame.
        ejector.Eject(new Vector3(0, 0), pileB, 0f, 3, 1);
        Assert.All(Icons, icon => Assert.True(Inside(icon, pileB)));
    }

    [Fact]
    public void EjectByAmountPicksAtMostMaxIconsWorthTheAmount()
    {
        // Picks icons worth at least 35 or stops at 5. For example, four gems are worth 40; with
        // the weights 1 and 10, five coins would stop at the cap.
        ejector.Eject(start, pileA, 35, 0f, 5);
        int count = ejector.objActives[0].Count + ejector.objActives[1].Count;
        int worth = ejector.objActives[0].Count * 1 + ejector.objActives[1].Count * 10;
        Assert.InRange(count, 1, 5);
        Assert.True(worth >= 35 || count == 5);
    }

    [Fact]
    public void CollectAndCollectFixationFlyTheirShareOfTheActiveIconsAndDisableThem()
    {
        ejector.Eject(start, pileA, 0f, 10, 0);
        var icons = Icons;
        // Collecting 0.5 of ten icons disables five and parks them at the start (-100, 0).
        ejector.Collect(start, 0.2f, 0.5f);
        Frames(5, 0.25f);
        Assert.Equal(5, icons.Count(icon => !icon.activeSelf));
        Assert.All(icons.Where(icon => !icon.activeSelf), icon => Assert.True(new Vector3(-100, 0) == icon.transform.localPosition));
        int made = ejector.transform.childCount;
        // Ejecting five more reuses the disabled icons, so the ejector's child count does not
        // grow.
        ejector.Eject(start, pileB, 0f, 5, 0);
        Assert.Equal(made, ejector.transform.childCount);

        var onB = ejector.objHeaps[pileB].ToArray();
        // CollectFixation aimed at pileA leaves exactly the icons on pileB active.
        ejector.CollectFixation(start, 0.2f, pileA);
        Frames(5, 0.25f);
        Assert.All(icons, icon => Assert.Equal(onB.Contains(icon), icon.activeSelf));
    }

    [Fact]
    public void CollectAreaTakesOnePileAndCollectExcludeAllButOneThenIconsAreReused()
    {
        ejector.Eject(start, pileA, 0f, 2, 0);
        ejector.Eject(start, pileB, 0f, 3, 0);
        ejector.Eject(start, pileC, 0f, 1, 0);
        var a = ejector.objHeaps[pileA].ToArray();
        var b = ejector.objHeaps[pileB].ToArray();
        var c = ejector.objHeaps[pileC].ToArray();

        // CollectArea takes only pileA's icons. CollectExclude then takes everything except pileB,
        // which leaves pool 0 holding 2 + 1 = 3 icons.
        ejector.CollectArea(start, 0.2f, pileA);
        Frames(5, 0.25f);
        Assert.True(a.All(icon => !icon.activeSelf) && b.Concat(c).All(icon => icon.activeSelf));
        ejector.CollectExclude(start, 0.2f, pileB);
        Frames(5, 0.25f);
        Assert.True(c.All(icon => !icon.activeSelf) && b.All(icon => icon.activeSelf));
        Assert.Equal(3, ejector.objPools[0].Count);

        int made = ejector.transform.childCount;
        // The three pooled icons from A and C are ejected again without new copies.
        ejector.Eject(start, pileA, 0f, 3, 0);
        Assert.Equal(made, ejector.transform.childCount);
        Assert.True(a.Concat(c).All(icon => icon.activeSelf));
    }

    [Fact]
    public void CleanUpDisablesAndPoolsEveryIcon()
    {
        ejector.Eject(start, pileA, 0f, 2, 0);
        ejector.Eject(start, pileA, 0f, 2, 1);
        // CleanUp empties every active list and puts two icons per sample into its pool, all
        // disabled.
        ejector.CleanUp();
        Assert.Empty(Icons);
        Assert.Equal(new[] { 2, 2 }, ejector.objPools.Select(pool => pool.Count));
        Assert.All(ejector.objPools.SelectMany(pool => pool), icon => Assert.False(icon.activeSelf));

        ejector.Eject(start, pileB, 0f, 2, 0);
        // A collect aimed at pileA leaves the two fresh icons on pileB untouched.
        ejector.CollectArea(start, 0.2f, pileA);
        Frames(5, 0.25f);
        Assert.Equal(2, Icons.Count(icon => icon.activeSelf && Inside(icon, pileB)));
    }
}

public class EffectsTests : EngineTest
{
    [Fact]
    public void ParticleManagerRestartsOnEachEnableOnlyWhenAsked()
    {
        // The parent gets only a ParticleManager, yet a ParticleSystem is read from it. The spark
        // child is therefore the second system that GetComponentsInChildren returns.
        ParticleSystem Make(bool restart)
        {
            var go = new GameObject("Effect");
            go.SetActive(false);
            go.AddComponent<ParticleManager>().RestartOnEnable = restart;
            new GameObject("Spark").AddComponent<ParticleSystem>().transform.SetParent(go.transform);
            go.SetActive(true);
            return go.GetComponent<ParticleSystem>();
        }
        var restarting = Make(true);
        var plain = Make(false);
        plain.Play();
        // The restarting effect plays without Play, while the plain one needs the explicit call.
        Assert.True(restarting.isPlaying);
        Frames(10, 0.1f);
        var spark = restarting.GetComponentsInChildren<ParticleSystem>()[1];
        Assert.True(restarting.particleCount > 0 && spark.particleCount > 0 && plain.particleCount > 0);

        restarting.gameObject.SetActive(false);
        restarting.gameObject.SetActive(true);
        plain.gameObject.SetActive(false);
        plain.gameObject.SetActive(true);
        // Re-enabling the restarting effect clears the particles of both parent and child and
        // plays again. The plain one keeps its particles.
        Assert.True(restarting.particleCount == 0 && spark.particleCount == 0 && restarting.isPlaying);
        Assert.True(plain.particleCount > 0);
    }

    [Fact]
    public void FlowLightMovesTheMaterialAcrossActiveImagesAfterThePeriod()
    {
        var go = new GameObject("Flow", typeof(RectTransform));
        go.SetActive(false);
        var flow = go.AddComponent<FlowLight>();
        flow.period = 1;
        flow.onceTime = 0.5f;
        flow.flowMat = new Material(Shader.Find("UI/Flow"));
        flow.Imgs = Enumerable.Range(0, 3).Select(i => new GameObject("Img" + i, typeof(Image)).GetComponent<Image>()).ToArray();
        flow.Imgs[1].gameObject.SetActive(false);
        go.SetActive(true);

        // With period 1, nothing gets the material for 0.75 s. At 1.0 s the first image holds it
        // with _Schedule 0.5, and at 1.25 s the schedule is back to 0.
        Frames(3, 0.25f);
        Assert.All(flow.Imgs, img => Assert.Null(img.material));
        Frames(1, 0.25f);
        Assert.Same(flow.flowMat, flow.Imgs[0].material);
        Assert.Equal(0.5f, flow.flowMat.GetFloat("_Schedule"));
        Frames(1, 0.25f);
        Assert.Equal(0, flow.flowMat.GetFloat("_Schedule"));
        // At 1.75 s the inactive second image is skipped: the third gets the material and the
        // first loses it. Disabling the component resets _Schedule to 0.
        Frames(2, 0.25f);
        Assert.Same(flow.flowMat, flow.Imgs[2].material);
        Assert.Null(flow.Imgs[0].material);
        Assert.Equal(0.5f, flow.flowMat.GetFloat("_Schedule"));
        go.SetActive(false);
        Assert.Equal(0, flow.flowMat.GetFloat("_Schedule"));
    }

    [Fact]
    public void ProfilerButtonTogglesTheMemoryFigures()
    {
        new GameObject("Profiler").AddComponent<GameProfiler>();
        Frames(1);
        // Until Debug is pressed, only the button is drawn. A press adds six labels shaped
        // Name:value with two decimals and M, and the Mono figures are nonzero; a second press
        // hides them.
        Assert.Equal(new[] { "Button:Debug" }, GUILayout.drawn);
        GUILayout.Press("Debug");
        Frames(1);
        var labels = GUILayout.drawn.Where(line => line.StartsWith("Label:")).ToArray();
        Assert.Equal(6, labels.Length);
        Assert.All(labels, label => Assert.Matches(new Regex(@"^Label:\w+:\d+\.\d\dM$"), label));
        Assert.DoesNotContain(labels, label => label.EndsWith(":0.00M") && label.Contains("Mono"));
        GUILayout.Press("Debug");
        Frames(1);
        Assert.Equal(new[] { "Button:Debug" }, GUILayout.drawn);
    }

    [Fact]
    public void FlyToRisesWaitsRisesAgainAndDestroysTheText()
    {
        var text = new GameObject("Tip", typeof(Text)).GetComponent<Text>();
        text.transform.position = new Vector3(0, 100);
        // From y 100, the text reaches 150 by 0.5 s and holds there until 2.5 s. It climbs again,
        // reaches 200 and is destroyed at 3 s, after which it compares equal to null.
        text.FlyTo(3);
        Frames(2, 0.25f);
        Assert.Equal(150, text.transform.position.y, 3);
        Frames(8, 0.25f);
        Assert.Equal(150, text.transform.position.y, 3);
        Frames(1, 0.25f);
        Assert.InRange(text.transform.position.y, 151, 199);
        Frames(1, 0.25f);
        Assert.True(text == null);
        Assert.Equal(200, text.transform.position.y, 3);
    }
}

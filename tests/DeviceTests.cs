/*
 * Tests the device-facing code through the engine host. It covers how the install referrer merges
 * the streaming-assets file, PlayerPrefs and the clipboard, the string wrappers of the native
 * library, the WeChat bridge calls, and the timing and distance text of the location service.
 * Every test starts from EngineTest's reset: a fresh host, empty PlayerPrefs and an empty
 * clipboard. Tests that load over HTTP call OnMainThread first, then pump frames until the result
 * shows. Referrer drops the singleton so each call parses the sources again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class DeviceTests : EngineTest
{
    /// <summary>
    /// setenv and unsetenv change the process environment. The import test expects each native
    /// wrapper to return the variable named after its import, or null when that variable is unset.
    /// </summary>
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);
    /// <summary>
    /// These calls point descriptor 1 at a file so that whatever the WeChat bridge writes to
    /// standard output can be read back line by line.
    /// </summary>
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int to);
    [DllImport("libc")] static extern int open(string path, int flags, int mode);
    [DllImport("libc")] static extern int close(int fd);

    static Dictionary<string, string> Referrer()
    {
        // Clearing the private static mInstance makes InstallReferrer.I build a new instance.
        // Without this, GetReferrerInfo would hand back the dictionary left by an earlier test.
        typeof(InstallReferrer).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return InstallReferrer.I.GetReferrerInfo();
    }

    [Fact]
    public void ReferrerMergesTheFileThePrefsAndTheClipboardOnce()
    {
        // A fresh temp directory per run keeps this data.txt away from the path the other tests
        // read.
        Application.streamingAssetsPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "data.txt"), "channel:store;campaign:0;");
        // Expected merge: the file gives channel=store, and the prefs' campaign=spring replaces
        // the file's 0. user=7 is added, and the key written with a space before its colon does
        // not appear.
        PlayerPrefs.SetString("INSTALL_REFERRER", "campaign:spring;user:7;channel :other;");
        // The clipboard text begins with the app identifier. From its query, campaign=summer loses
        // to the prefs' spring, ref=friend is added, and "bad" with no '=' is left out.
        UniClipboard.SetText(Application.identifier + "?campaign=summer&ref=friend&bad");

        var info = Referrer();
        var expected = new Dictionary<string, string> { ["channel"] = "store", ["campaign"] = "spring", ["user"] = "7", ["ref"] = "friend" };
        Assert.Equal(expected, info);
        // Reading consumes the clipboard. A second GetReferrerInfo returns the same object, and
        // the prefs are rewritten as key:value; pairs in the merged order.
        Assert.Equal("", UniClipboard.GetText());
        Assert.Same(info, InstallReferrer.I.GetReferrerInfo());
        Assert.Equal("channel:store;campaign:spring;user:7;ref:friend;", PlayerPrefs.GetString("INSTALL_REFERRER"));
    }

    [Fact]
    public void AnEmptyFileAndAnotherAppsClipboardLeaveThePrefs()
    {
        // After the host reset, the default streaming-assets data.txt is expected to be empty.
        Assert.Equal("", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "data.txt")));
        PlayerPrefs.SetString("INSTALL_REFERRER", "user:7;");
        // A clipboard prefixed with another app's identifier is ignored, so only the prefs pairs
        // come back.
        UniClipboard.SetText("com.other.app?ref=friend");
        Assert.Equal(new Dictionary<string, string> { ["user"] = "7" }, Referrer());
    }

    [Fact]
    public void FromAUrlTheFilePairsArriveInALaterFrameAndAFailureIsLogged()
    {
        // Only /apk/data.txt is served; any other path gets 404.
        using var server = new TestServer((request, body) =>
            request.Url.AbsolutePath == "/apk/data.txt" ? (200, System.Text.Encoding.UTF8.GetBytes("channel:store;campaign:0;")) : (404, new byte[0]));
        OnMainThread();
        Application.streamingAssetsPath = server.url + "apk";
        PlayerPrefs.SetString("INSTALL_REFERRER", "channel:other;campaign:spring;");
        var info = Referrer();
        // Until the download lands, the prefs value stands. In a later frame the file's channel
        // replaces it in the same dictionary, and the prefs are rewritten.
        Assert.Equal("other", info["channel"]);
        FramesUntil(() => info["channel"] == "store");
        Assert.Equal("channel:store;campaign:spring;", PlayerPrefs.GetString("INSTALL_REFERRER"));

        // The file under /gone is answered 404, and the failure appears only as a logged error.
        Application.streamingAssetsPath = server.url + "gone";
        Referrer();
        FramesUntil(() => logs.Any(l => l.StartsWith("Error: Load Install Referrer Failed :HTTP/1.1 404")));
    }

    [Fact]
    public void EachNativeValueIsWhatTheLibraryGivesForItsImport()
    {
        // Each public static string method counts as a wrapper whose import name is its own name
        // without the first character. The test expects 54 of them.
        var wrappers = typeof(TelromexPlugin).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.ReturnType == typeof(string)).ToArray();
        Assert.Equal(54, wrappers.Length);
        foreach (var wrapper in wrappers)
        {
            string import = wrapper.Name.Substring(1);
            setenv(import, "value of " + import, 1);
            Assert.Equal("value of " + import, wrapper.Invoke(null, null));
            unsetenv(import);
            Assert.Null(wrapper.Invoke(null, null));
        }
        // greadf returns a raw pointer. It is read with PtrToStringAnsi and is IntPtr.Zero when
        // the variable is unset.
        setenv("greadf", "raw", 1);
        Assert.Equal("raw", Marshal.PtrToStringAnsi(TelromexPlugin.greadf()));
        unsetenv("greadf");
        Assert.Equal(IntPtr.Zero, TelromexPlugin.greadf());
    }

    [Fact]
    public void WeChatCallsReachTheBridgeWithTheirArgumentsInOrder()
    {
        WeChatInterface wechat = new WeChatIOS();
        string file = Path.GetTempFileName();
        // saved keeps the real standard output so the finally block can restore it even if a
        // bridge call throws. fd is closed right after dup2 because descriptor 1 now holds the
        // file.
        int saved = dup(1), fd = open(file, 577, 420);
        dup2(fd, 1);
        close(fd);
        bool installed, opened;
        try
        {
            wechat.Awake("wx1", "https://link/", "Bridge", "OnResp");
            wechat.Login();
            wechat.Pay("partner", "prepay", "Sign=WXPay", "nonce", "1700000000", "sign");
            wechat.ShareImageSession("/a.png", "t1", "d1");
            wechat.ShareImageTimeline("/b.png", "t2", "d2");
            wechat.ShareWebSession("https://x/", "t3", "d3");
            wechat.ShareWebTimeline("https://y/", "t4", "d4");
            installed = wechat.IsWeChatInstalled();
            opened = wechat.OpenWeChat();
        }
        finally
        {
            dup2(saved, 1);
            close(saved);
        }
        // Both queries return false. Each call writes one line: its underscore-prefixed name, then
        // its arguments joined by ", ", in call order.
        Assert.False(installed || opened);
        Assert.Equal(new[]
        {
            "_Awake(wx1, https://link/, Bridge, OnResp)", "_Login()", "_Pay(partner, prepay, Sign=WXPay, nonce, 1700000000, sign)",
            "_ShareImageSession(/a.png, t1, d1)", "_ShareImageTimeline(/b.png, t2, d2)", "_ShareWebSession(https://x/, t3, d3)",
            "_ShareWebTimeline(https://y/, t4, d4)", "_IsWeChatInstalled()", "_OpenWeChat()"
        }, File.ReadAllLines(file));
    }

    [Fact]
    public void RequestStoresTheDevicePositionOnceItHasStarted()
    {
        // Before any request the location reads "0,0", and a distance against it gives the failure
        // text.
        Assert.Equal("0,0", LocationService.GetLocation());
        Input.location.SetDevice(true, 2, false, 31.25f, 121.5f);
        new GameObject("Location").AddComponent<LocationService>();
        Assert.Equal("获取距离失败", LocationService.GetDistanceString("31.5,121.5"));
        // After three 0.5-second frames the position is still unset; two more frames store it.
        LocationService.Request();
        Frames(3, 0.5f);
        Assert.Equal("0,0", LocationService.GetLocation());
        Frames(2, 0.5f);
        // A culture that uses a comma as decimal separator shows that GetLocation stays
        // culture-invariant ("31.25,121.5"). The distance text, by contrast, follows the current
        // culture: 27,xxxx kilometres.
        var culture = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        Assert.Equal("31.25,121.5", LocationService.GetLocation());
        Assert.Matches("^距离27,\\d{4}千米$", LocationService.GetDistanceString("31.5,121.5"));
        CultureInfo.CurrentCulture = culture;

        Assert.Matches("^距离27\\.\\d\\d\\d\\d千米$", LocationService.GetDistanceString("31.5,121.5"));
        // 0.001 degree of latitude is about 111 metres. That switches the unit to metres with two
        // decimals.
        Assert.Matches("^距离11\\d\\.\\d\\d米$", LocationService.GetDistanceString("31.251,121.5"));
        // A single number, the unset "0,0" and non-numeric parts all give the failure text.
        Assert.Equal("获取距离失败", LocationService.GetDistanceString("31.5"));
        Assert.Equal("获取距离失败", LocationService.GetDistanceString("0,0"));
        Assert.Equal("获取距离失败", LocationService.GetDistanceString("north,east"));
    }

    [Fact]
    public void RequestLocationCallsBackOnlyWhenTheDeviceRuns()
    {
        // With no LocationService in the scene, the call only logs an error and never calls back.
        LocationService.RequestLocation((lat, lng) => { });
        Assert.Contains("Error: Has no location service!", logs);
        new GameObject("Location").AddComponent<LocationService>();
        var got = new List<string>();
        // The device is tried disabled, enabled but failing, and enabled and working. Only the
        // last case reports lat 10 and lng 20.
        foreach (var (enabled, fails) in new[] { (false, false), (true, true), (true, false) })
        {
            Input.location.SetDevice(enabled, 1, fails, 10, 20);
            LocationService.RequestLocation((lat, lng) => got.Add(enabled + "," + fails + ":" + lat + "," + lng));
            Frames(6, 0.5f);
        }
        Assert.Equal(new[] { "True,False:10,20" }, got);
    }

    [Fact]
    public void DistanceBetweenTwoPointsIsShownInItsUnit()
    {
        // One degree of latitude gives 111.1896 km to four decimals. Half the equator, about 20015
        // km, is shown as "2万千米".
        Assert.Equal("111.1896千米", LocationService.GetDistanceString(0, 0, 1, 0));
        Assert.Equal("2万千米", LocationService.GetDistanceString(0, 0, 0, 180));
    }
}

/*
 * Tests GameUtils helpers. These cover a deep copy of a plain object and a clone of a serializable
 * cyclic graph, QuickSort over an inclusive index range, in-place shuffling, and texture resizing
 * in three filter modes. They also check the millisecond time stamp under a zone in daylight
 * saving time. Profile is not marked serializable and holds a list. Node is serializable, can
 * point back to itself through next, and keeps a private field that is readable only through
 * Secret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class Profile
{
    public string name;
    public List<int> scores = new List<int>();
}

[Serializable]
public class Node
{
    public string name;
    public Node next;
    /// <summary>
    /// secret has no setter, so the Secret values read from the clone show that private fields are
    /// copied too.
    /// </summary>
    private int secret;

    public Node() { }
    public Node(int secret) => this.secret = secret;
    public int Secret => secret;
}

public class GameUtilsTests : EngineTest
{
    [Fact]
    public void DeepCopyAndDeepCloneGiveEqualSeparateCopies()
    {
        var profile = new Profile { name = "ann", scores = { 3, 1 } };
        var copy = GameUtils.DeepCopy(profile);
        Assert.NotSame(profile.scores, copy.scores);
        Assert.Equal("ann", copy.name);
        Assert.Equal(new[] { 3, 1 }, copy.scores);

        // A two-node ring. The clone must keep the cycle, so clone.next.next is the clone itself.
        var ring = new Node(7) { name = "a" };
        ring.next = new Node(8) { name = "b", next = ring };
        var clone = ring.DeepClone();
        Assert.NotSame(ring, clone);
        Assert.Equal(("a", "b", 7, 8), (clone.name, clone.next.name, clone.Secret, clone.next.Secret));
        Assert.Same(clone, clone.next.next);
    }

    [Fact]
    public void QuickSortSortsOnlyTheGivenRange()
    {
        var arr = new[] { 9, 5, 3, 5, 1, 8, 5, 2, 7, 0 };
        // The bounds are inclusive. Indexes 1 to 8 are sorted with their duplicate 5s, while the 9
        // at index 0 and the 0 at index 9 stay put.
        GameUtils.QuickSort(arr, 1, 8);
        Assert.Equal(new[] { 9, 1, 2, 3, 5, 5, 5, 7, 8, 0 }, arr);
        var pair = new[] { 4, 2, 1 };
        GameUtils.QuickSort(pair, 0, 1);
        Assert.Equal(new[] { 2, 4, 1 }, pair);
        // A fixed seed gives repeatable arrays of 1 to 17 values drawn from 0..5, so duplicates
        // are common.
        var random = new System.Random(3);
        for (int n = 0; n < 200; n++)
        {
            var values = Enumerable.Range(0, n % 17 + 1).Select(i => random.Next(6)).ToArray();
            GameUtils.QuickSort(values, 0, values.Length - 1);
            Assert.Equal(values.OrderBy(v => v), values);
        }
    }

    [Fact]
    public void QuickRandomShufflesInPlaceOrOnlyThePortion()
    {
        var list = Enumerable.Range(0, 8).ToList();
        Assert.Same(list, GameUtils.QuickRandom(list));
        Assert.Equal(Enumerable.Range(0, 8), list.OrderBy(v => v));
        // Among 100 two-element shuffles, at least one must leave 0 first. This rules out a
        // shuffle that always swaps.
        Assert.Contains(Enumerable.Range(0, 100), n => GameUtils.QuickRandom(new List<int> { 0, 1 })[0] == 0);

        var part = Enumerable.Range(0, 8).ToList();
        // Only indexes 2, 3 and 4 are permuted, so the end index 5 is not included.
        GameUtils.QuickRandom(part, true, 2, 5);
        Assert.Equal(new[] { 0, 1, 5, 6, 7 }, part.Take(2).Concat(part.Skip(5)));
        Assert.Equal(new[] { 2, 3, 4 }, part.Skip(2).Take(3).OrderBy(v => v));
    }

    static Texture2D Filled(int width, int height, Func<int, int, Color> color)
    {
        var tex = new Texture2D(width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                tex.SetPixel(x, y, color(x, y));
        return tex;
    }

    [Theory]
    [InlineData(GameUtils.ImageFilterMode.Nearest)]
    [InlineData(GameUtils.ImageFilterMode.Biliner)]
    [InlineData(GameUtils.ImageFilterMode.Average)]
    public void ResizeTextureKeepsOneColourWhenShrinkingAndEnlarging(GameUtils.ImageFilterMode mode)
    {
        var colour = new Color(0.2f, 0.4f, 0.6f, 1);
        // A 10x6 source becomes 5x3, 25x15 and 15x9 in RGBA32. A single colour must come back
        // within 1e-4 summed over its channels.
        foreach (var (scale, width, height) in new[] { (0.5f, 5, 3), (2.5f, 25, 15), (1.5f, 15, 9) })
        {
            var result = GameUtils.ResizeTexture(Filled(10, 6, (x, y) => colour), mode, scale);
            Assert.Equal((width, height, TextureFormat.RGBA32), (result.width, result.height, result.format));
            Assert.All(result.GetPixels(), c => Assert.True(Math.Abs(c.r - 0.2f) + Math.Abs(c.g - 0.4f) + Math.Abs(c.b - 0.6f) + Math.Abs(c.a - 1) < 1e-4f));
        }
    }

    [Fact]
    public void EnlargingReadsStayOnTheLastColumnAndRow()
    {
        // Red follows x and green follows y. Doubled to 4x4, pixel (3,0) matches source (1,0) and
        // (3,3) matches (1,1), so reads stop at the last column and row.
        var source = Filled(2, 2, (x, y) => new Color(x, y, 0, 1));
        foreach (var mode in new[] { GameUtils.ImageFilterMode.Nearest, GameUtils.ImageFilterMode.Biliner })
        {
            var result = GameUtils.ResizeTexture(source, mode, 2);
            Assert.Equal(new Color(1, 0, 0, 1).ToString(), result.GetPixel(3, 0).ToString());
            Assert.Equal(new Color(1, 1, 0, 1).ToString(), result.GetPixel(3, 3).ToString());
        }
    }

    [Fact]
    public void TimeStampIsMillisecondsSinceTheEpochInAZoneOnSummerTime()
    {
        string saved = Environment.GetEnvironmentVariable("TZ");
        // Sydney is chosen while it is on summer time, Berlin otherwise, so the local offset
        // includes daylight saving. ClearCachedData makes TimeZoneInfo.Local read the changed TZ.
        bool sydneySummer = TimeZoneInfo.FindSystemTimeZoneById("Australia/Sydney").IsDaylightSavingTime(DateTime.UtcNow);
        Environment.SetEnvironmentVariable("TZ", sydneySummer ? "Australia/Sydney" : "Europe/Berlin");
        TimeZoneInfo.ClearCachedData();
        try
        {
            Assert.True(TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now));
            // The stamp must be within one second of UTC Unix milliseconds whatever the local
            // offset.
            Assert.InRange(GameUtils.GetTimeStamp() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", saved);
            TimeZoneInfo.ClearCachedData();
        }
    }
}

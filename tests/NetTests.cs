/*
 * SpriteTests sets sprites on Image and USpriteUGUI directly and from URLs. It covers download,
 * decode, an optional size limit and a failure callback. LuaHttpTests covers LuaHttp requests with
 * a Lua table of headers, the AES CryptGet and CryptPost, how errors reach the callback, the hex
 * and base64 helpers, and LuaFile. Network tests run a local TestServer whose handler receives the
 * request and body and returns a status and bytes. They call OnMainThread before sending, then
 * pump frames until the callback has run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Blocks.Core;
using Blocks.Net;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using Xunit;

public class SpriteTests : EngineTest
{
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAECAYAAACzzX7wAAAAFklEQVR4nGP4z8DwHx8GIVSIRQ1lCgBNGD/BTUakEAAAAABJRU5ErkJggg==");

    static T Make<T>() where T : Component => new GameObject("Image", typeof(T)).GetComponent<T>();

    [Fact]
    public void ASpriteIsSetAtOnceOnImageAndUSpriteUGUI()
    {
        var sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        var image = Make<Image>();
        var ugui = Make<USpriteUGUI>();
        image.SetSprite(sprite);
        ugui.SetSprite(sprite);
        Assert.Same(sprite, image.sprite);
        Assert.Same(sprite, ugui.sprite);
    }

    [Fact]
    public void AnHttpUrlIsDownloadedDecodedAndShrunkToTheSizeLimit()
    {
        using var server = new TestServer((request, body) => request.Url.AbsolutePath == "/gone.png" ? (404, new byte[0]) : (200, Png));
        var image = Make<Image>();
        var ugui = Make<USpriteUGUI>();
        Sprite got = null;
        int failed = 0;
        OnMainThread();
        image.SetSprite(server.url + "a.png", sp => got = sp);
        // With a limit of 4, the 8x4 download shrinks to 4x2, keeping its aspect ratio.
        ugui.SetSprite(server.url + "b.png", 4);
        // The 404 must report a single null sprite, so failed ends at 1, not 2 or 10.
        Make<Image>().SetSprite(server.url + "gone.png", sp => failed += sp == null ? 1 : 10);
        FramesUntil(() => got != null && ugui.sprite != null && failed > 0);
        Assert.Equal(1, failed);

        Assert.Same(got, image.sprite);
        Assert.Equal((8, 4), (got.texture.width, got.texture.height));
        Assert.Equal(1, got.texture.GetPixel(0, 3).r);
        Assert.Equal(1, got.texture.GetPixel(7, 0).b);
        Assert.Equal((4, 2), (ugui.sprite.texture.width, ugui.sprite.texture.height));
    }

    [Fact]
    public void AnEmptyUrlClearsAtOnceAndAnotherSchemeChangesNothing()
    {
        var sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        var image = Make<Image>();
        image.sprite = sprite;
        int calls = 0;
        // A scheme other than http changes nothing over three frames and never calls back.
        image.SetSprite("ftp://host/a.png", sp => calls++);
        Frames(3);
        Assert.Same(sprite, image.sprite);
        Assert.Equal(0, calls);
        // An empty URL clears the sprite synchronously and calls back once with null.
        image.SetSprite("", sp => calls += sp == null ? 1 : 10);
        Assert.Null(image.sprite);
        Assert.Equal(1, calls);
    }
}

public class LuaHttpTests : EngineTest
{
    /// <summary>
    /// 32 hex digits each, which gives a 16-byte AES key and IV.
    /// </summary>
    const string Key = "000102030405060708090a0b0c0d0e0f", Iv = "f0e0d0c0b0a090807060504030201000";

    static LuaTable Headers()
    {
        var headers = new LuaTable();
        headers.Set("Accept", "text/plain");
        headers.Set("Content-Type", "application/json");
        headers.Set("User-Agent", "Lua");
        headers.Set("X-Token", 42);
        return headers;
    }

    /// <summary>
    /// Echo joins method, path, the three headers, the token and the body with spaces, so one
    /// string checks all of them. A GET's empty body leaves a trailing space.
    /// </summary>
    static string Echo(HttpListenerRequest request, byte[] body) =>
        string.Join(" ", request.HttpMethod, request.Url.AbsolutePath, request.Headers["Accept"], request.ContentType,
            request.UserAgent, request.Headers["X-Token"], Encoding.UTF8.GetString(body));

    static object Call(Action<LuaFunction> send)
    {
        object result = null;
        // Records which thread ran the callback. Call then asserts it is the test's own thread, as
        // OnMainThread set up.
        int thread = Environment.CurrentManagedThreadId, calledOn = 0;
        OnMainThread();
        send(new LuaFunction(args => { result = args[0]; calledOn = Environment.CurrentManagedThreadId; return null; }));
        FramesUntil(() => result != null);
        Assert.Equal(thread, calledOn);
        return result;
    }

    /// <summary>
    /// A separate .NET Aes with the same key and IV checks LuaHttp's cipher from the outside.
    /// </summary>
    static ICryptoTransform Aes(bool encrypt)
    {
        var aes = System.Security.Cryptography.Aes.Create();
        return encrypt ? aes.CreateEncryptor(LuaHttp.FromHex(Key), LuaHttp.FromHex(Iv)) : aes.CreateDecryptor(LuaHttp.FromHex(Key), LuaHttp.FromHex(Iv));
    }

    static byte[] Apply(ICryptoTransform transform, byte[] data) => transform.TransformFinalBlock(data, 0, data.Length);

    [Fact]
    public void GetAndPostSendTheTableHeadersAndCallBackWithTheText()
    {
        using var server = new TestServer((request, body) => (200, Encoding.UTF8.GetBytes(Echo(request, body))));
        Assert.Equal("GET /get text/plain application/json Lua 42 ", Call(f => LuaHttp.Get(server.url + "get", Headers(), f)));
        Assert.Equal("POST /post text/plain application/json Lua 42 {\"名\":1}", Call(f => LuaHttp.Post(server.url + "post", Headers(), "{\"名\":1}", f)));
    }

    [Fact]
    public void CryptPostEncryptsTheBodyAndBothDecryptTheAnswer()
    {
        // The server decrypts any body and answers "got ..." encrypted, or "got nothing" when the
        // body is empty.
        using var server = new TestServer((request, body) =>
            (200, Apply(Aes(true), Encoding.UTF8.GetBytes("got " + (body.Length == 0 ? "nothing" : Encoding.UTF8.GetString(Apply(Aes(false), body)))))));
        Assert.Equal("got 你好", Call(f => LuaHttp.CryptPost(server.url, Key, Iv, null, "你好", f)));
        Assert.Equal("got nothing", Call(f => LuaHttp.CryptGet(server.url, Key, Iv, null, f)));
    }

    [Fact]
    public void ARefusedConnectionOrAnErrorStatusReachesTheCallbackAsTheException()
    {
        using var server = new TestServer((request, body) => (500, new byte[0]));
        // A 500 status, a refused port and a malformed URL each reach the callback as the
        // exception itself rather than being thrown.
        var error = Call(f => LuaHttp.Get(server.url, null, f));
        Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)Assert.IsType<WebException>(error).Response).StatusCode);
        Assert.IsType<WebException>(Call(f => LuaHttp.Post("http://127.0.0.1:" + TestServer.FreePort() + "/", null, "x", f)));
        Assert.IsType<UriFormatException>(Call(f => LuaHttp.Get("no url", null, f)));
    }

    [Fact]
    public void WhatTheCallbackThrowsIsLoggedAndNotHandedBackToIt()
    {
        using var server = new TestServer((request, body) => (200, Encoding.UTF8.GetBytes("ok")));
        var seen = new System.Collections.Generic.List<object>();
        OnMainThread();
        // The callback runs once with "ok". What it throws is logged as an Exception and not
        // passed back to it.
        LuaHttp.Get(server.url, null, new LuaFunction(args => { seen.Add(args[0]); throw new InvalidOperationException("bad script"); }));
        FramesUntil(() => logs.Contains("Exception: InvalidOperationException: bad script"));
        Assert.Equal(new object[] { "ok" }, seen);
    }

    [Fact]
    public void HexConvertsBothWaysAndRejectsBadText()
    {
        Assert.Equal("3caf", LuaHttp.ToHex(new byte[] { 0x3c, 0xaf }, false));
        Assert.Equal("3CAF", LuaHttp.ToHex(new byte[] { 0x3c, 0xaf }, true));
        // FromHex accepts mixed case. An odd length or a non-hex digit throws ArgumentException.
        Assert.Equal(new byte[] { 0x0a, 0x1f }, LuaHttp.FromHex("0a1F"));
        Assert.Throws<ArgumentException>(() => LuaHttp.FromHex("0a1"));
        Assert.Throws<ArgumentException>(() => LuaHttp.FromHex("0g"));
        Assert.Null(LuaHttp.ToHex(null, true));
        Assert.Null(LuaHttp.FromHex(null));
    }

    [Fact]
    public void EncryptionRoundTripsTextAndAWrongKeyThrows()
    {
        var data = Encoding.UTF8.GetBytes("Grüße, 世界");
        var cipher = LuaHttp.Encrypt(data, Key, Iv);
        // Padding rounds the cipher up to whole 16-byte blocks. It must equal what the default
        // .NET Aes mode produces.
        Assert.Equal(0, cipher.Length % 16);
        Assert.Equal(data, LuaHttp.Decrypt(cipher, Key, Iv));
        Assert.Equal(cipher, Apply(Aes(true), data));
        var text = LuaHttp.EncryptBase64("Grüße, 世界", Key, Iv);
        Assert.Equal(Convert.ToBase64String(cipher), text);
        Assert.Equal("Grüße, 世界", LuaHttp.Base64Decrypt(text, Key, Iv));
        // Swapping key and IV fails in decryption. ThrowsAny also accepts a subclass of
        // CryptographicException.
        Assert.ThrowsAny<CryptographicException>(() => LuaHttp.Decrypt(cipher, Iv, Key));
        Assert.Null(LuaHttp.Encrypt(null, Key, Iv));
        Assert.Null(LuaHttp.Decrypt(null, Key, Iv));
        Assert.Null(LuaHttp.EncryptBase64(null, Key, Iv));
        Assert.Null(LuaHttp.Base64Decrypt(null, Key, Iv));
    }

    [Fact]
    public void LuaFileWritesAppendsOverwritesReadsAndDeletes()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Assert.Null(LuaFile.Read(dir, "save.txt"));
        // With false, each Write appends its text and a newline. With true, it replaces the file.
        LuaFile.Write(dir, "save.txt", "one", false);
        LuaFile.Write(dir, "save.txt", "two", false);
        Assert.Equal("one\ntwo\n", LuaFile.Read(dir, "save.txt"));
        LuaFile.Write(dir, "save.txt", "three", true);
        Assert.Equal("three\n", LuaFile.Read(dir, "save.txt"));
        LuaFile.Delete(dir, "save.txt");
        Assert.Null(LuaFile.Read(dir, "save.txt"));
    }
}

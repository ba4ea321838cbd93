/*
 * Implements WeChatInterface on iOS. Each public method forwards its arguments unchanged to a
 * native function of the same name with a leading underscore. Only IsWeChatInstalled and
 * OpenWeChat return a result. Login, Pay and the share calls return nothing here, so any outcome
 * has to come back by another path.
 */
using System.Runtime.InteropServices;

public class WeChatIOS : WeChatInterface
{
    /// <summary>
    /// "__Internal" means the native functions are statically linked into the app binary itself, as
    /// iOS requires, rather than loaded from a separate library.
    /// </summary>
    const string DllImport = "__Internal";

    [DllImport (DllImport)]
    extern static void _Awake (string appid, string universallink, string unityObject, string unityMethod);

    [DllImport (DllImport)]
    extern static void _Login ();

    [DllImport (DllImport)]
    extern static void _Pay (string partnerid, string prepayid, string package, string nonceStr, string timestamp,
        string sign);

    [DllImport (DllImport)]
    extern static void _ShareImageSession (string path, string title, string description);

    [DllImport (DllImport)]
    extern static void _ShareImageTimeline (string path, string title, string description);

    [DllImport (DllImport)]
    extern static void _ShareWebSession (string url, string title, string description);

    [DllImport (DllImport)]
    extern static void _ShareWebTimeline (string url, string title, string description);

    [DllImport (DllImport)]
    extern static bool _IsWeChatInstalled ();
    
    [DllImport (DllImport)]
    extern static bool _OpenWeChat();

    /// <summary>
    /// Hands the app id and universal link to native code, together with the name of a Unity object
    /// and a method on it.
    /// </summary>
    public void Awake (string appid, string universallink, string unityObject, string unityMethod)
    {
        _Awake (appid, universallink, unityObject, unityMethod);
    }

    public void Login ()
    {
        _Login ();
    }

    /// <summary>
    /// Every payment field, including timestamp, is passed as a string exactly as given, with no
    /// checks or formatting.
    /// </summary>
    public void Pay (string partnerid, string prepayid, string package, string nonceStr, string timestamp, string sign)
    {
        _Pay (partnerid, prepayid, package, nonceStr, timestamp, sign);
    }

    public void ShareImageSession (string path, string title, string description)
    {
        _ShareImageSession (path, title, description);
    }

    public void ShareImageTimeline (string path, string title, string description)
    {
        _ShareImageTimeline (path, title, description);
    }

    public void ShareWebSession (string url, string title, string description)
    {
        _ShareWebSession (url, title, description);
    }

    public void ShareWebTimeline (string url, string title, string description)
    {
        _ShareWebTimeline (url, title, description);
    }

    /// <summary>
    /// Returns the native answer directly, with no caching, so each call asks the native side
    /// again.
    /// </summary>
    public bool IsWeChatInstalled ()
    {
        return _IsWeChatInstalled ();
    }
    
    public bool OpenWeChat()
    {
        return _OpenWeChat();
    }
}

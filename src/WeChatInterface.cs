/// <summary>
/// What the game asks of WeChat, whatever the platform's bridge.
/// </summary>
public interface WeChatInterface
{
    void Awake(string appid, string universallink, string unityObject, string unityMethod);
    void Login();
    /// <summary>
    /// Every payment field, the timestamp included, is passed as a string, so callers format it
    /// before the call.
    /// </summary>
    void Pay(string partnerid, string prepayid, string package, string nonceStr, string timestamp, string sign);
    /// <summary>
    /// The image shares take a file path and the web shares a url; each Session and Timeline pair
    /// takes the same parameters.
    /// </summary>
    void ShareImageSession(string path, string title, string description);
    void ShareImageTimeline(string path, string title, string description);
    void ShareWebSession(string url, string title, string description);
    void ShareWebTimeline(string url, string title, string description);
    bool IsWeChatInstalled();
    bool OpenWeChat();
}

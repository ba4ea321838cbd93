/*
 * Collects install-attribution key/value pairs from three sources: a data.txt in streaming assets,
 * a copy saved in PlayerPrefs, and clipboard text that starts with the app identifier.
 * GetReferrerInfo builds the dictionary on its first call and merges the sources in that order, so
 * an earlier value wins unless it is "0". It then saves the merged result to PlayerPrefs and
 * clears the clipboard. The saved form is "key:value;" pairs, written by DictToString and read
 * back by DictFromString.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.IO;

public class InstallReferrer
{
    private static InstallReferrer mInstance;
    public static InstallReferrer I
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new InstallReferrer();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Null until the first GetReferrerInfo call. After that the same dictionary is returned, and a
    /// late URL load keeps filling it.
    /// </summary>
    private Dictionary<string, string> referrerInfo;
    private const string ReferrerPrefKey = "INSTALL_REFERRER";
    
    public Dictionary<string, string> GetReferrerInfo()
    {
        if (referrerInfo == null)
        {
            referrerInfo = new Dictionary<string, string>();
            LoadReferrerTxt();
            FromPrefs();
            FromClipboard();
            PlayerPrefs.SetString(ReferrerPrefKey, DictToString(referrerInfo));
            // Because the clipboard is cleared here, a pasted referrer is read only once, and
            // later runs get it from PlayerPrefs.
            UniClipboard.SetText("");
        }

        return referrerInfo;
    }

    private void FromPrefs()
    {
        var referrerPrefContent = PlayerPrefs.GetString(ReferrerPrefKey, "");
        Debug.Log("GetPrefContent:" + referrerPrefContent);

        var referrerPrefInfo = DictFromString(referrerPrefContent);

        if (referrerPrefInfo != null)
        {
            foreach (var info in referrerPrefInfo)
            {
                var key = info.Key.Trim();
                var value = info.Value.Trim();
                if (referrerInfo.TryGetValue(key, out var oldValue))
                {
                    // Only a "0" placeholder already in the dictionary is overwritten. Any other
                    // existing value is kept.
                    if (oldValue.Trim() == "0")
                    {
                        referrerInfo[key] = value;
                    }
                }
                else
                {
                    referrerInfo.Add(key, value);
                }
            }
        }
    }

    private void FromClipboard()
    {
        var content = UniClipboard.GetText();
        Debug.Log("Get Clipboard Text:" + content);
        // Expected text is the app identifier, one separator character, then key=value pairs
        // joined by '&'. With identifier "com.a.b", the text "com.a.b?x=1&y=2" yields x=1 and y=2.
        if (string.IsNullOrEmpty(content) || !content.StartsWith(Application.identifier, StringComparison.Ordinal))
        {
            return;
        }

        // Guards the Substring below: text that is only the identifier has no room for the
        // separator character.
        if (content.Length <= Application.identifier.Length)
        {
            return;
        }
        content = content.Substring(Application.identifier.Length + 1);

        var properties = content.Split('&');

        foreach (var str in properties)
        {
            var prop = str.Split('=');
            // A piece with no '=' or more than one, such as "x=a=b", is skipped.
            if (prop.Length == 2)
            {
                var key = prop[0].Trim();
                var value = prop[1].Trim();
                if (referrerInfo.TryGetValue(key, out var oldValue))
                {
                    if (oldValue == "0")
                    {
                        referrerInfo[key] = value;
                    }
                }
                else
                {
                    referrerInfo.Add(key, value);
                }
            }
        }
    }

    private async void LoadReferrerTxt()
    {
        var filePath = Path.Combine(Application.streamingAssetsPath, "data.txt");
        Debug.Log("Load InstallReferrer Path:" + filePath);
        
        string text;
        // On Android, streamingAssetsPath is a URL into the app package, so it must be read with
        // UnityWebRequest rather than File.
        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            using var request = UnityWebRequest.Get(filePath);
            await request.SendWebRequest();
            if (request.isHttpError || request.isNetworkError)
            {
                Debug.LogError("Load Install Referrer Failed :" + request.error);
                return;
            }

            text = request.downloadHandler.text;
        }
        else
        {
            text = File.ReadAllText(filePath);
        }

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // Entries are key:value separated by ';'. Only the first two ':' parts are used. A file
        // from a URL arrives after the merge, so its values replace the merged ones, except a
        // "0", and the result is saved again.
        foreach (var dataStr in text.Split(';'))
        {
            var data = dataStr.Split(':');
            if (data.Length < 2)
            {
                continue;
            }
            var key = data[0].Trim();
            var value = data[1].Trim();
            if (value != "0" || !referrerInfo.ContainsKey(key))
            {
                referrerInfo[key] = value;
            }
        }
        // A local read reaches no await, so it finishes before GetReferrerInfo saves. Only the URL
        // branch needs to save here.
        if (filePath.Contains("://"))
        {
            PlayerPrefs.SetString(ReferrerPrefKey, DictToString(referrerInfo));
        }
    }

    private string DictToString(Dictionary<string, string> dict)
    {
        var sb = new StringBuilder();
        foreach (var item in dict)
        {
            sb.Append(item.Key + ":" + item.Value);
            sb.Append(";");
        }

        return sb.ToString();
    }

    private Dictionary<string, string> DictFromString(string str)
    {
        var dict = new Dictionary<string, string>();

        // "a:1;b:2;" gives a=1 and b=2. The empty piece after the last ';' and any entry with an
        // extra ':' fail the length check and are dropped. Keys and values are not trimmed here;
        // FromPrefs trims them.
        var items = str.Split(';');

        foreach (var item in items)
        {
            var data = item.Split(':');
            if (data.Length == 2)
            {
                dict.Add(data[0], data[1]);
            }
        }

        return dict;
    }
}

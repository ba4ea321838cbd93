/*
 * Extension methods that set a sprite on an Image or a USpriteUGUI, either directly or by loading
 * it from a URL through NetImageRequest.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Blocks.Core;
using DG.Tweening;
using Random = System.Random;

public static class UIExtension
{
    public static void SetSprite(this Image img, Sprite sp)
    {
        img.sprite = sp;
    }

    public static void SetSprite(this Image img, string url, Action<Sprite> callback, int sizeLimit = -1)
    {
        // An empty url clears the sprite and reports null to the callback straight away.
        if (string.IsNullOrEmpty(url))
        {
            img.sprite = null;
            callback(null);
            return;
        }
        // Only URLs starting with "http", in any letter case, are loaded. Any other URL leaves the
        // sprite unchanged, and the callback is never called.
        if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
        {
            NetImageRequest.LoadSprite(url, sizeLimit, false, delegate(Sprite sp)
            {
                img.sprite = sp;
                callback(sp);
            });
        }
    }

    public static void SetSprite(this USpriteUGUI img, Sprite sp)
    {
        img.sprite = sp;
    }

    public static void SetSprite(this USpriteUGUI img, string url, int sizeLimit = -1)
    {
        if (string.IsNullOrEmpty(url))
        {
            img.sprite = null;
            return;
        }
        // As above, a non-http URL leaves the current sprite in place.
        if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
        {
            NetImageRequest.LoadSprite(url, sizeLimit, false, delegate(Sprite sp)
            {
                img.sprite = sp;
            });
        }
    }
}

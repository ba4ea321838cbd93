using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Blocks.Core
{
    public static class NetImageRequest
    {
        /// <summary>
        /// Downloads the image on CoroutineManager, shrinks it so that no side is over sizeLimit (when
        /// above 0) and calls back in a frame with its sprite, or with null when it cannot be had.
        /// </summary>
        public static void LoadSprite(string url, int sizeLimit, bool mipChain, Action<Sprite> callback)
        {
            CoroutineManager.I.StartCoroutine(Loading(url, sizeLimit, mipChain, callback));
        }

        private static IEnumerator Loading(string url, int sizeLimit, bool mipChain, Action<Sprite> callback)
        {
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain);
                if (request.isNetworkError || request.isHttpError || !texture.LoadImage(request.downloadHandler.data))
                {
                    Debug.LogError("Cannot load image from " + url + ": " + request.error);
                    callback(null);
                    yield break;
                }
                int side = Mathf.Max(texture.width, texture.height);
                if (sizeLimit > 0 && side > sizeLimit)
                {
                    texture = GameUtils.ResizeTexture(texture, GameUtils.ImageFilterMode.Average, (float)sizeLimit / side);
                }
                callback(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
            }
        }
    }
}

/*
 * Loads an AudioWrapper asset named under the Audio folder through AssetsLoader.I, logging an
 * error and returning null when no asset is found.
 */
using UnityEngine;
using System.IO;

namespace Blocks.Audio
{
    public class AudioLoader
    {
        private const string AudioFolder = "Audio";

        public AudioWrapper LoadWrapper(string wrapperName)
        {
            var realName = Path.Combine(AudioFolder, wrapperName);
            var audio = AssetsLoader.I.LoadAsset<AudioWrapper>(realName);
            if (audio == null)
            {
                Debug.LogError("Cannot Load AudioClip named :" + wrapperName);
            }
            return audio;
        }

    }
}

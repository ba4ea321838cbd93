/*
 * Holds the UI configuration asset's fade clips and serves them by name. OnInit indexes
 * uiFadeClips into a dictionary; until it runs, GetFadeClip finds nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Blocks.UI
{
    /// <summary>
    /// UI配置
    /// </summary>
    public class UISetting : ScriptableBase<UISetting>
    {
        public UIFadeClip[] uiFadeClips;

        private Dictionary<string, UIFadeClip> uiFadeClipDict = new Dictionary<string, UIFadeClip>();

        public List<UIFadeClip> clips;
        
        public override void OnInit()
        {
            if(uiFadeClips!=null)
            {
                for(int i=0;i<uiFadeClips.Length;i++)
                {
                    UIFadeClip clip = uiFadeClips[i];
                    if(clip == null)
                    {
                        continue;
                    }

                    // Null entries are skipped, and for a repeated clipName the first clip wins.
                    if(uiFadeClipDict.ContainsKey(clip.clipName))
                    {
                        continue;
                    }

                    uiFadeClipDict.Add(clip.clipName, clip);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name; a null name throws ArgumentNullException from
        /// TryGetValue.
        /// </summary>
        public UIFadeClip GetFadeClip(string clipName)
        {
            UIFadeClip clip = null;
            uiFadeClipDict.TryGetValue(clipName, out clip);
            return clip;
        }
    }
}

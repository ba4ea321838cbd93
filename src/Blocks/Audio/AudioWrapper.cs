/*
 * Holds alternative clips for one sound and hands out one of them: null for a missing or empty
 * list, the single entry when there is one, and otherwise a random pick. Avaiable reports whether
 * any entry is a real clip.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Blocks.Audio
{
    public class AudioWrapper : ScriptableObject
    {
        public List<AudioClip> clips = new List<AudioClip>();
        public bool loop;

        public float volume = 1;
        public float pitch = 1;

        public AudioClip GetClip()
        {
            if (clips == null || clips.Count == 0)
            {
                return null;
            }
            if (clips.Count == 1)
            {
                return clips[0];
            }
            // Picks a random clip when there are several; null entries can be returned.
            return clips[UnityEngine.Random.Range(0, clips.Count)];
        }

        //音频是否可用
        public bool Avaiable()
        {
            // Unlike GetClip, this needs clips to be non-null, and it returns true only when at
            // least one entry is not null.
            if (clips.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < clips.Count; i++)
            {
                if (clips[i] != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

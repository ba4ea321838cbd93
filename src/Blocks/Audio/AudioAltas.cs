/*
 * Holds a display name, a set of audio wrappers, a necessity flag and a list of packable assets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Blocks.Audio
{
    public class AudioAltas : ScriptableObject
    {
        public string displayName;
        public AudioWrapper[] audios;
        public bool necessary = true;

        public List<UnityEngine.Object> packables = new List<UnityEngine.Object>();

    }
}

using System;

namespace Blocks.UI
{
    /// <summary>
    /// One named fade, lasting its number of frames.
    /// </summary>
    [Serializable]
    public class UIFadeClip
    {
        public string clipName;
        public int frames;
    }
}

using System;
using System.Collections;
using UnityEngine;

namespace Blocks.UI
{
    /// <summary>
    /// Fades a view's CanvasGroup in on open and out on close, over the frames of the UIFadeClip that
    /// UISetting holds under clipName; without such a clip the fade is done at once.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UIFader : MonoBehaviour
    {
        public string clipName;

        private Coroutine fading;

        public void In()
        {
            Fade(0, 1, null);
        }

        /// <summary>
        /// done is called once the view has faded out.
        /// </summary>
        public void Out(Action done)
        {
            Fade(1, 0, done);
        }

        private void Fade(float from, float to, Action done)
        {
            if (fading != null)
            {
                StopCoroutine(fading);
            }
            fading = StartCoroutine(Fading(from, to, done));
        }

        private IEnumerator Fading(float from, float to, Action done)
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            UIFadeClip clip = UISetting.I.GetFadeClip(clipName);
            int frames = clip == null ? 0 : clip.frames;
            group.alpha = from;
            for (int i = 1; i <= frames; i++)
            {
                yield return null;
                group.alpha = from + (to - from) * i / frames;
            }
            group.alpha = to;
            fading = null;
            if (done != null)
            {
                done();
            }
        }
    }
}

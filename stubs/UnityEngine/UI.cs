// Stand-in for UnityEngine.UI: Graphic, Image, Text, ILayoutElement and LayoutElement, holding what the
// scripts set; nothing is rendered.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Graphic can be added as it stands here, while Unity's Graphic is abstract, so only
    /// subclasses such as Image and Text can be added.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Material material { get; set; }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    /// <summary>
    /// A negative size means unset, as in Unity.
    /// </summary>
    public class LayoutElement : MonoBehaviour, ILayoutElement
    {
        public float minWidth { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
        public int layoutPriority { get; set; } = 1;
    }
}

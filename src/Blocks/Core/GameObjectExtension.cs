using UnityEngine;

namespace Blocks.Core
{
    public static class GameObjectExtension
    {
        /// <summary>
        /// The object's RectTransform, or null when it has a plain Transform.
        /// </summary>
        public static RectTransform GetRectTransform(this GameObject go)
        {
            return go.transform as RectTransform;
        }
    }
}

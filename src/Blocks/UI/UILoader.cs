using UnityEngine;

namespace Blocks.UI
{
    /// <summary>
    /// UI prefabs by name, or null.
    /// </summary>
    public static class UILoader
    {
        public static GameObject Load(string name)
        {
            return AssetsLoader.I.LoadAsset<GameObject>(name);
        }

        public static GameObject LoadResources(string name)
        {
            return Resources.Load<GameObject>(name);
        }
    }
}

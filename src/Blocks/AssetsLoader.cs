using UnityEngine;

namespace Blocks
{
    /// <summary>
    /// Loads assets by path from the engine's Resources; null when there is none of that type.
    /// </summary>
    public class AssetsLoader
    {
        private static AssetsLoader m_Instance;

        public static AssetsLoader I
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new AssetsLoader();
                }
                return m_Instance;
            }
        }

        public T LoadAsset<T>(string path) where T : Object
        {
            return Resources.Load<T>(path);
        }
    }
}

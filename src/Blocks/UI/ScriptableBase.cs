using UnityEngine;

namespace Blocks.UI
{
    /// <summary>
    /// A settings asset with one shared instance: I loads the asset named after T once and calls
    /// OnInit on it.
    /// </summary>
    public abstract class ScriptableBase<T> : ScriptableObject where T : ScriptableBase<T>
    {
        private static T m_Instance;

        public static T I
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = AssetsLoader.I.LoadAsset<T>(typeof(T).Name);
                    if (m_Instance != null)
                    {
                        m_Instance.OnInit();
                    }
                }
                return m_Instance;
            }
        }

        public abstract void OnInit();
    }
}

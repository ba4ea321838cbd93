using UnityEngine;

public class CoroutineManager : MonoBehaviour
{
    private static CoroutineManager instance;
    /// <summary>
    /// First access creates a host object. A destroyed instance tests as null and is replaced.
    /// </summary>
    public static CoroutineManager I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("Coroutinemanager").AddComponent<CoroutineManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        // An instance placed in a scene becomes the shared one and survives scene loads.
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

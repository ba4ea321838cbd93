/*
 * Keeps the UI instances created under one canvas in two name-keyed dictionaries. Find and
 * FindOrCreate work on pool, instantiating a prefab from UILoader.Load on first request and
 * returning the stored instance afterwards. Cache and CleanCache work on cacheablePool, whose
 * stored object is passed through Blocks.Core.Caching. New instances are parented to this canvas
 * and left inactive for the caller to show. On destroy, each cacheable entry is handed to
 * Caching.Clean before both dictionaries are emptied.
 */
using System.Collections.Generic;
using Blocks.Core;
using UnityEngine;

namespace Blocks.UI
{
    /// <summary>
    /// 根节点Canvas
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class UICanvas : MonoBehaviour
    {
        Dictionary<string, GameObject> pool = new Dictionary<string, GameObject>();

        Dictionary<string, GameObject> cacheablePool = new Dictionary<string, GameObject>();

        /// <summary>
        /// 查找子节点
        /// </summary>
        public T Find<T>(string name) where T : MonoBehaviour
        {
            GameObject obj = null;
            // Unity's overloaded null test also treats a destroyed object as missing, so stale
            // entries read as not found.
            if(pool.TryGetValue(name, out obj) && obj != null)
            {
                return obj.GetComponent<T>();
            }
            return default(T);
        }

        /// <summary>
        /// 查找子节点或创建
        /// </summary>
        public T FindOrCreate<T>(string name, out bool found) where T : MonoBehaviour
        {
            T view = Find<T>(name);
            
            if(view != null)
            {
                found = true;
                return view;
            }

            found = false;

            GameObject prefab = UILoader.Load(name);

            if(prefab == null)
            {
                Debug.LogWarning("Not find object named:"+name);
                return default(T);
            }

            GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);

            obj.name = name;

            // SetParent keeps the world transform, so scale and local position are reset
            // afterwards to place the object at the canvas origin at unit scale.
            obj.transform.SetParent(transform);

            obj.transform.localScale = Vector3.one;

            obj.transform.localPosition = Vector3.zero;

            // Zero sizeDelta makes the rect match its anchors, so with stretched anchors it fills
            // the canvas.
            obj.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            
            obj.gameObject.SetActive(false);

            // A destroyed object still stored under this name is replaced.
            pool[name] = obj;

            return obj.GetComponent<T>();
        }

        /// <summary>
        /// 查找缓存池子节点或创建
        /// </summary>
        public T Cache<T>(string name, out GameObject obj) where T : MonoBehaviour
        {
            // TryGetValue leaves obj null when the name is absent, so the null test below covers
            // both a missing entry and a destroyed one.
            cacheablePool.TryGetValue(name, out obj);
            if(obj == null)
            {
                GameObject prefab = UILoader.Load(name);

                if(prefab == null)
                {
                    Debug.LogWarning("Not find cacheable object named:"+name);
                    return default(T);
                }

                obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);

                obj.name = name;

                obj.transform.SetParent(transform);

                obj.transform.localScale = Vector3.one;

                obj.transform.localPosition = Vector3.zero;
                
                obj.gameObject.SetActive(false);

                cacheablePool[name] = obj;
            }

            // The stored object itself stays in cacheablePool; T is read from whatever Caching.Get
            // returns for it.
            return Blocks.Core.Caching.Get(obj).GetComponent<T>();
        }

        /// <summary>
        /// 清理缓存
        /// </summary>
        public void CleanCache(string name)
        {
            GameObject obj = null;
            cacheablePool.TryGetValue(name, out obj);
            if(obj == null)
            {
                return;
            }
            Blocks.Core.Caching.Clean(obj, false);
        }

        /// <summary>
        /// 查找所有子节点
        /// </summary>
        public GameObject[] FindAll()
        {
            List<GameObject> objs = new List<GameObject>();
            foreach(KeyValuePair<string, GameObject> keyValue in pool)
            {
                // Entries whose object was destroyed are skipped.
                if(keyValue.Value != null)
                {
                    objs.Add(keyValue.Value);
                }
            }
            return objs.ToArray();
        }

        /// <summary>
        /// 查找所有子节点
        /// </summary>
        public T[] FindAll<T>() where T : MonoBehaviour
        {
            List<T> objs = new List<T>();
            foreach(KeyValuePair<string, GameObject> keyValue in pool)
            {
                // Entries whose object was destroyed or has no T component are left out.
                T obj = keyValue.Value != null ? keyValue.Value.GetComponent<T>() : null;
                if(obj != null)
                {
                    objs.Add(obj);
                }
            }
            return objs.ToArray();
        }

        /// <summary>
        /// pool entries are only forgotten, while cacheable objects are first passed to
        /// Caching.Clean with false.
        /// </summary>
        void OnDestroy()
        {
            pool.Clear();
            foreach(KeyValuePair<string, GameObject> keyValue in cacheablePool)
            {
                Blocks.Core.Caching.Clean(keyValue.Value, false);
            }
            cacheablePool.Clear();
        }
    }
}

/*
 * Keeps, for each template, the copies Get has handed out and those Clean has deactivated. Get
 * reuses a deactivated copy before it instantiates a new one, and Clean with destroy set destroys
 * every copy and forgets the template.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Blocks.Core
{
    /// <summary>
    /// Active copies of a template, beside it under the same parent, reused once cleaned.
    /// </summary>
    public static class Caching
    {
        private class Copies
        {
            public readonly List<GameObject> used = new List<GameObject>();
            public readonly List<GameObject> free = new List<GameObject>();
        }

        private static readonly Dictionary<GameObject, Copies> caches = new Dictionary<GameObject, Copies>();

        public static GameObject Get(GameObject template)
        {
            Copies copies;
            if (!caches.TryGetValue(template, out copies))
            {
                copies = new Copies();
                caches.Add(template, copies);
            }
            // Copies destroyed elsewhere compare equal to null under Unity's ==, so they are
            // dropped here rather than handed out.
            copies.free.RemoveAll(obj => obj == null);
            GameObject copy;
            if (copies.free.Count > 0)
            {
                copy = copies.free[copies.free.Count - 1];
                copies.free.RemoveAt(copies.free.Count - 1);
            }
            else
            {
                // With false, the copy keeps the template's local transform values under the
                // shared parent; setting the name drops Unity's (Clone) suffix.
                copy = Object.Instantiate(template, template.transform.parent, false);
                copy.name = template.name;
            }
            copy.SetActive(true);
            copies.used.Add(copy);
            return copy;
        }

        /// <summary>
        /// Deactivates the copies handed out for reuse, or destroys them all when destroy is set.
        /// </summary>
        public static void Clean(GameObject template, bool destroy)
        {
            Copies copies;
            if (!caches.TryGetValue(template, out copies))
            {
                return;
            }
            // Copies destroyed elsewhere are skipped here, so they leave the cache when used is
            // cleared.
            foreach (var copy in copies.used)
            {
                if (copy != null)
                {
                    copy.SetActive(false);
                    copies.free.Add(copy);
                }
            }
            copies.used.Clear();
            if (destroy)
            {
                // free now also holds the copies just deactivated, so every surviving copy is
                // destroyed.
                copies.free.ForEach(Object.Destroy);
                caches.Remove(template);
            }
        }
    }
}

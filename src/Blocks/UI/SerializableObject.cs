using System;
using UnityEngine;

namespace Blocks.UI
{
    public class SerializableObject : MonoBehaviour
    {
        /// <summary>
        /// Calls action for each SerializableObject on this object's direct children, active or not.
        /// </summary>
        public void ForeachChildren(Action<SerializableObject> action)
        {
            foreach (Transform child in transform)
            {
                foreach (var item in child.gameObject.GetComponents<SerializableObject>())
                {
                    action(item);
                }
            }
        }
    }
}

/*
 * Fans the UI lifecycle calls out through a hierarchy: OnCreate, OnOpen and OnClose first call the
 * same method on every UIBehavior that ForeachChildren yields, then on each serialized listener in
 * array order. OnDestroy reaches only the listeners, not the children.
 */
using UnityEngine;

namespace Blocks.UI
{
    /// <summary>
    /// 自定义UIBehavior
    /// </summary>
    public abstract class UIBehavior : SerializableObject, IUIBehaviour
    {
        /// <summary>
        /// Serialized but hidden from the Inspector; when null, only children are notified.
        /// </summary>
        [HideInInspector][SerializeField] internal IUIBehaviour[] listeners;

        public void OnCreate()
        {
            //递归子对象列
            ForeachChildren((child) =>
            {
                // Children that are not UIBehavior are skipped; a child's own call repeats this
                // fan-out for its children and listeners.
                if (child is UIBehavior)
                {
                    (child as UIBehavior).OnCreate();
                }
            });
            //监听者列
            if (listeners != null)
            {
                for (int i = 0; i < listeners.Length; i++)
                {
                    listeners[i].OnCreate();
                }
            }
        }

        public void OnOpen()
        {
            //递归子对象列
            ForeachChildren((child) =>
            {
                if (child is UIBehavior)
                {
                    (child as UIBehavior).OnOpen();
                }
            });
            //监听者列
            if (listeners != null)
            {
                for (int i = 0; i < listeners.Length; i++)
                {
                    listeners[i].OnOpen();
                }
            }
        }

        public void OnClose()
        {
            //递归子对象列
            ForeachChildren((child) =>
            {
                if (child is UIBehavior)
                {
                    (child as UIBehavior).OnClose();
                }
            });
            //监听者列
            if (listeners != null)
            {
                for (int i = 0; i < listeners.Length; i++)
                {
                    listeners[i].OnClose();
                }
            }
        }

        public void OnDestroy()
        {
            if (listeners != null)
            {
                for (int i = 0; i < listeners.Length; i++)
                {
                    listeners[i].OnDestroy();
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change what counts as active; by default a disabled component
        /// or inactive object is not active.
        /// </summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

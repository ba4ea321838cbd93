/*
 * Resolves a layout value, such as minimum, preferred or flexible size, for a RectTransform from
 * the ILayoutElement components on it and on its descendants. The axis wrappers pick width for
 * axis 0 and height for any other value. The width and height methods each hand a property
 * selector to GetChildrenLayoutProperty, which does the priority resolution.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Blocks.UI
{
    public static class UILayoutUtily
    {
        public static float GetChildrenMinSize(RectTransform rect, Int32 axis)
        {
            return axis == 0 ? GetChildrenMinWidth(rect) : GetChildrenMinHeight(rect);
        }

        public static float GetChildrenPreferredSize(RectTransform rect, Int32 axis)
        {
            return axis == 0 ? GetChildrenPreferredWidth(rect) : GetChildrenPreferredHeight(rect);
        }

        public static float GetChildrenFlexibleSize(RectTransform rect, Int32 axis)
        {
            return axis == 0 ? GetChildrenFlexibleWidth(rect) : GetChildrenFlexibleHeight(rect);
        }

        public static float GetChildrenMinWidth(RectTransform rect)
        {
            return GetChildrenLayoutProperty(rect, e => e.minWidth, 0f);
        }

        public static float GetChildrenPreferredWidth(RectTransform rect)
        {
            // Preferred never falls below minimum: if the minimum resolves to 120 and the
            // preferred value to 80, the result is 120.
            return Mathf.Max(GetChildrenLayoutProperty(rect, e => e.minWidth, 0f), GetChildrenLayoutProperty(rect, e => e.preferredWidth, 0f));
        }

        public static float GetChildrenFlexibleWidth(RectTransform rect)
        {
            return GetChildrenLayoutProperty(rect, e => e.flexibleWidth, 0f);
        }

        public static float GetChildrenMinHeight(RectTransform rect)
        {
            return GetChildrenLayoutProperty(rect, e => e.minHeight, 0f);
        }

        public static float GetChildrenPreferredHeight(RectTransform rect)
        {
            return Mathf.Max(GetChildrenLayoutProperty(rect, e => e.minHeight, 0f), GetChildrenLayoutProperty(rect, e => e.preferredHeight, 0f));
        }

        public static float GetChildrenFlexibleHeight(RectTransform rect)
        {
            return GetChildrenLayoutProperty(rect, e => e.flexibleHeight, 0f);
        }
        
        public static float GetChildrenLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            ILayoutElement source;
            return GetChildrenLayoutProperty(rect, property, defaultValue, out source);
        }

        /// <summary>
        /// Returns the value from the highest layoutPriority among active components with a
        /// non-negative value, taking the largest value on a tie, and reports the supplying
        /// component in source; with no such component it returns defaultValue, but a null rect
        /// returns 0.
        /// </summary>
        public static float GetChildrenLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null)
                return 0;
            var result = defaultValue;
            var highestPriority = Int32.MinValue;

            // Includes components on rect itself; GetComponentsInChildren skips inactive
            // GameObjects by default, and the check below also drops disabled behaviours.
            var components = rect.GetComponentsInChildren<ILayoutElement>();

            for (var i = 0; i < components.Length; i++)
            {
                ILayoutElement item = components[i];

                if (item is Behaviour && !((Behaviour)item).isActiveAndEnabled)
                        continue;
                    
                var priority = item.layoutPriority;

                // If this layout components has lower priority than a previously used, ignore it.
                if (priority < highestPriority)
                    continue;

                // If this layout property is set to a negative value, it means it should be ignored.
                var value = property(item);

                if (value < 0)
                    continue;

                // If this layout components has higher priority than all previous ones,
                // overwrite with the new value.
                if (priority > highestPriority)
                {
                    // Example: preferred widths 100 and 150 at priority 1 and 80 at priority 2
                    // give 80 in any order; with only the priority-1 pair the result is 150.
                    result = value;
                    highestPriority = priority;
                    source = item;
                    continue;
                }

                // If the value is bigger than the previous, use it.
                if (value > result)
                {
                    result = value;
                    source = item;
                }
            }
            return result;
        }
    }
}

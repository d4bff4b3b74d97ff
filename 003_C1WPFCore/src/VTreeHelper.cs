namespace C1.WPF.Core
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Provides helper methods used to easily navigate the Visual tree.
    /// </summary>
    public static class VTreeHelper
    {
        /// <summary>
        /// Gets the first child in the visual tree of the specified type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="type">Type to be matched.</param>
        /// <returns>The first child of the specified type.</returns>
        public static DependencyObject GetChildOfType(DependencyObject reference, System.Type type)
        {
            // Only the first child (index 0) is followed at each level, so a match in any sibling
            // branch is never found. The reference itself is not tested. Returns null when the
            // chain ends without a match.
            DependencyObject returnValue = null;
            if (VisualTreeHelper.GetChildrenCount(reference) > 0)
            {
                returnValue = VisualTreeHelper.GetChild(reference, 0);
                for (; returnValue != null; returnValue = VisualTreeHelper.GetChild(returnValue, 0))
                {
                    if (type.IsAssignableFrom(returnValue.GetType()))
                    {
                        break;
                    }

                    if (VisualTreeHelper.GetChildrenCount(returnValue) <= 0)
                    {
                        returnValue = null;
                        break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the children of an object in a visual tree of a specific type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="type">Type to be matched.</param>
        /// <param name="list">Matched children.</param>
        public static void GetChildrenOfType(DependencyObject reference, System.Type type, ref IList<DependencyObject> list)
        {
            // Depth-first in child order. Matches are appended to the caller's list, which must be
            // non-null, and existing entries are kept. The search does not descend below a match,
            // so matches nested inside a matching element are not added.
            DependencyObject returnValue = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(reference);
            for (int i = 0; i < childrenCount; i++)
            {
                returnValue = VisualTreeHelper.GetChild(reference, i);
                if (returnValue != null)
                {
                    if (type.IsAssignableFrom(returnValue.GetType()))
                    {
                        list.Add(returnValue);
                    }
                    else if (VisualTreeHelper.GetChildrenCount(returnValue) > 0)
                    {
                        GetChildrenOfType(returnValue, type, ref list);
                    }
                }
            }
        }

        /// <summary>
        /// Gets first parent of specified type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="type">Type to be matched.</param>
        /// <returns>The first parent of the specified type.</returns>
        public static DependencyObject? GetParentOfType(DependencyObject reference, System.Type type)
        {
            return GetParentOfType(reference, type, null, false);
        }

        /// <summary>
        /// Gets first parent of specified type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="type">Type to be matched.</param>
        /// <param name="endObject">The object to end at if not found.</param>
        /// <returns>The first parent of the specified type.</returns>
        public static DependencyObject? GetParentOfType(DependencyObject reference, System.Type type, DependencyObject endObject)
        {
            return GetParentOfType(reference, type, endObject, false);
        }

        /// <summary>
        /// Gets first parent of specified type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="type">Type to be matched.</param>
        /// <param name="lookOutsideVisualTree">Allow search up beyond visual tree if needed.</param>
        /// <returns>The first parent of the specified type.</returns>
        public static DependencyObject? GetParentOfType(DependencyObject reference, System.Type type, bool lookOutsideVisualTree)
        {
            return GetParentOfType(reference, type, null, lookOutsideVisualTree);
        }

        /// <summary>
        /// Gets first parent of specified type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="type">Type to be matched.</param>
        /// <param name="endObject">The object to end at if not found.</param>
        /// <param name="lookOutsideVisualTree">Allow search up beyond visual tree if needed.</param>
        /// <returns>The first parent of the specified type.</returns>
        public static DependencyObject? GetParentOfType(DependencyObject reference, System.Type type, DependencyObject endObject, bool lookOutsideVisualTree)
        {
            // The reference itself is never tested; the search starts at its parent. A null
            // reference gives null.
            var returnValue = reference;
            if (returnValue == null)
            {
                return null;
            }

            do
            {
                var newValue = VisualTreeHelper.GetParent(returnValue);
                // The logical parent is used only when there is no visual parent, and only for a
                // FrameworkElement. This lets the search continue past roots such as popup
                // content.
                if (newValue == null && lookOutsideVisualTree)
                {
                    if (returnValue is FrameworkElement elem)
                    {
                        newValue = elem.Parent;
                    }
                }
                // endObject is exclusive: reaching it returns null even if it is of the requested
                // type.
                if (newValue == null || newValue == endObject)
                {
                    return null;
                }
                if (type.IsAssignableFrom(newValue.GetType()))
                {
                    return newValue;
                }
                returnValue = newValue;
            }
            while (true);
        }

        /// <summary>
        /// Gets first parent of any specified type.
        /// </summary>
        /// <param name="reference">Reference object that can be either a Visual or a Visual3D.</param>
        /// <param name="types">List of possible types to match.</param>
        /// <param name="endObject">End object.</param>
        /// <returns>The first parent of any specified type.</returns>
        public static DependencyObject? GetFirstParent(DependencyObject reference, IList<System.Type> types, DependencyObject? endObject)
        {
            // Walks the visual tree only, with no logical-parent fallback. The nearest ancestor
            // matching any listed type wins, regardless of list order. An empty list walks to the
            // root and returns null. endObject is exclusive.
            var returnValue = reference;
            if (returnValue == null)
            {
                return null;
            }

            do
            {
                var newValue = VisualTreeHelper.GetParent(returnValue);
                if (newValue == null || newValue == endObject)
                {
                    return null;
                }
                System.Type newType = newValue.GetType();
                foreach (System.Type type in types)
                {
                    if (type.IsAssignableFrom(newType))
                    {
                        return newValue;
                    }
                }
                returnValue = newValue;
            }
            while (true);
        }
    }
}

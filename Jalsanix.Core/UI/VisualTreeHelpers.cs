using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Jalsanix.Core.UI
{
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Finds an ancestor of a given item.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="current">The current item to get the ancestor from.</param>
        /// <returns>The first ancestor of the specified type.</returns>
        public static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            current = GetVisualOrLogicalParent(current);

            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = GetVisualOrLogicalParent(current);
            }

            return null;
        }

        /// <summary>
        /// Finds a Child of a given item in the visual tree. 
        /// </summary>
        ///<remarks>
        /// <see href="http://msdn.microsoft.com/en-us/library/bb613579.aspx"/> remarks section.
        /// </remarks>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="childName">x:Name or Name of child. </param>
        /// <returns>The first child item that matches the submitted type parameter.
        /// If not matching item can be found, null is being returned.</returns>
        public static T FindChild<T>(DependencyObject parent, string childName = null)
           where T : DependencyObject
        {
            // Confirm parent is valid.
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        //  if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }

                    // A differently named element of the same type may hold the named one.
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else
                {
                    // Child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
        /// <summary>
        /// Finds all descendants of a given type in the visual tree. 
        /// </summary>
        /// <param name="depObj">The item whose descendants are searched.</param>
        /// <typeparam name="T">The type of the queried items.</typeparam>
        /// <returns>Every descendant that matches the submitted type parameter.</returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int childCount = VisualTreeHelper.GetChildrenCount(depObj), i = 0; i < childCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private static DependencyObject GetVisualOrLogicalParent(DependencyObject obj)
        {
            if (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(obj);
            }

            return LogicalTreeHelper.GetParent(obj);
        }
    }
}

/*
 * Depth of a tree item: the number of TreeViewItems above it, found by walking up its visual
 * parents until the owning TreeView.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalsanix.Core.Extensions
{
    public static class TreeViewItemExtensions
    {
        public static int GetDepth(this TreeViewItem item)
        {
            int depth = 0;
            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeView))
            {
                if (parent is TreeViewItem)
                    depth++;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return depth;
        }
    }
}

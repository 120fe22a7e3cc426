using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telratro.UITools.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The nearest of <paramref name="start"/> and its parents that is a <typeparamref name="T"/>,
        /// going up the visual tree (the logical tree for content elements such as a Run); null
        /// when none is found before <paramref name="stopAt"/> or the root.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject start, DependencyObject stopAt) where T : DependencyObject
        {
            var current = start;
            while (current != null && current != stopAt)
            {
                var found = current as T;
                if (found != null)
                {
                    return found;
                }
                current = current is Visual || current is Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}

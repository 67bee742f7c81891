using System.Windows;
using System.Windows.Media;

namespace DataGenerator.Common.Helper
{
    public static class WpfHelper
    {
        /// <summary>
        /// Nearest parent of type T in the visual tree, null if there is none
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts from the parent, so child itself is never returned, even when it
            // is a T.
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
    }
}

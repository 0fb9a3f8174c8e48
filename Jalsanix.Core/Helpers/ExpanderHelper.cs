/*
 * Registers an attached boolean property, IsSelected, that defaults to false and can be read or
 * set on any DependencyObject through the static GetIsSelected and SetIsSelected accessors.
 */
using System.Windows;

namespace Jalsanix.Core.Helpers
{
    public class ExpanderHelper
    {
        public static readonly DependencyProperty IsSelectedProperty = 
      DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(ExpanderHelper),
        new PropertyMetadata(false));

        public static bool GetIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedProperty);
        }

        public static void SetIsSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSelectedProperty, value);
        }

    }
}

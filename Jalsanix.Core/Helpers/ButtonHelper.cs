/*
 * Declares attached WPF dependency properties that let XAML set a corner radius and two image
 * paths on any element. Each property pairs a registered static field with static Get and Set
 * accessors, which is the pattern WPF needs to resolve an attached property name in markup.
 */
using System.Windows;

namespace Jalsanix.Core.Helpers
{
    public class ButtonHelper
    {
        #region ButtonCornerRadius

        /// <summary>
        /// Defaults to 0.0, so elements that never set the property read back a zero radius.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(double) , typeof(ButtonHelper) , 
                new PropertyMetadata(0.0));
        public static double GetCornerRadius(DependencyObject obj)
        {
            return (double)obj.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject obj , double value)
        {
            obj.SetValue(CornerRadiusProperty, value);
        }

        #endregion 

        #region ButtonImagePath
        
        /// <summary>
        /// Registered under the name MoseOverImagePath exactly as spelled, so markup must use that
        /// spelling; elements that never set it read an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty MoseOverImagePathProperty =
            DependencyProperty.RegisterAttached("MoseOverImagePath" , typeof(string) , typeof(ButtonHelper) , 
                new PropertyMetadata(""));

        public static string GetMoseOverImagePath(DependencyObject obj)
        {
            return (string)obj.GetValue(MoseOverImagePathProperty);
        }

        public static void SetMoseOverImagePath(DependencyObject obj , string value)
        {
            obj.SetValue(MoseOverImagePathProperty , value);
        }


        /// <summary>
        /// Like the mouse-over path, this defaults to an empty string, so code testing for an image
        /// should check for empty, not null.
        /// </summary>
        public static readonly DependencyProperty MouseClikedImagePathProperty =
            DependencyProperty.RegisterAttached("MouseClikedImagePath", typeof(string), typeof(ButtonHelper),
                new PropertyMetadata(""));

        public static string GetMouseClikedImagePath(DependencyObject obj)
        {
            return (string)obj.GetValue(MouseClikedImagePathProperty);
        }

        public static void SetMouseClikedImagePath(DependencyObject obj , string value)
        {
            obj.SetValue(MouseClikedImagePathProperty , value);
        }

        #endregion 
    }
}

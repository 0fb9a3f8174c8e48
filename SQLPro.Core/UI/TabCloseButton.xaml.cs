/*
 * Image that acts as a tab's close button, showing MouseOverImageSource while the pointer is over
 * it and MouseOutImageSource otherwise.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SQLPro.Core.UI
{
    public class TabCloseButton : System.Windows.Controls.Image
    {
        public ImageSource MouseOverImageSource { get; set; }

        /// <summary>
        /// Registered so the out image can be set from XAML or a binding; its change callback
        /// copies the value into the CLR property, which also updates Source.
        /// </summary>
        public static readonly DependencyProperty MouseOutImageSourceProperty =
                DependencyProperty.Register("MouseOutImageSource", typeof(ImageSource), typeof(TabCloseButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMouseOutImageSourceChanged));
        static void OnMouseOutImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            (sender as TabCloseButton).MouseOutImageSource = e.NewValue as ImageSource;
        }

        ImageSource mouseOutImageSource;
        public ImageSource MouseOutImageSource
        {
            get { return this.mouseOutImageSource; }
            // Also sets Source at once, so the button shows this image before any mouse event
            // occurs.
            set
            {
                mouseOutImageSource = value;
                this.Source = value;
            }
        }

        public TabCloseButton()
        {
            MouseEnter += TabCloseButton_MouseEnter;
            MouseLeave += TabCloseButton_MouseLeave;
        }

        /// <summary>
        /// Restores the value held in the field, which is the one the setter last stored.
        /// </summary>
        void TabCloseButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Source = this.mouseOutImageSource;
        }

        void TabCloseButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Source = this.MouseOverImageSource;
        }
    }
}

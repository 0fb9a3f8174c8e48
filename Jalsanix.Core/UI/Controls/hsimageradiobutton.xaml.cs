/*
 * Defines a radio button with separate images for the checked and unchecked states, an image size,
 * a corner radius, and a background and border brush for the checked state. Each setting is a
 * dependency property, so it can be styled, bound and animated from XAML. Each has a CLR wrapper
 * that only reads or writes the stored value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Jalsanix.Core.UI.Controls
{
    /// <summary>
    /// Interaction logic for HSImageRadioButton.xaml
    /// </summary>
    public partial class HSImageRadioButton : RadioButton
    {
        /// <summary>
        /// Both images default to null until a value is set.
        /// </summary>
        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register("CheckedImage", typeof(BitmapImage), typeof(HSImageRadioButton), new PropertyMetadata(null));
        public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.Register("UncheckedImage", typeof(BitmapImage), typeof(HSImageRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// The registered default type is int, so a value of any other type, such as a double,
        /// fails the property's type check.
        /// </summary>
        public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(int), typeof(HSImageRadioButton), new PropertyMetadata(30));

        public static readonly DependencyProperty BorderCornerRadiusProperty = DependencyProperty.Register(
            "BorderCornerRadius"
            , typeof(CornerRadius)
            , typeof(HSImageRadioButton)
            , new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Default brush objects are created once at registration and shared by every instance that
        /// has not set its own.
        /// </summary>
        public static readonly DependencyProperty CheckedBackgroundProperty = DependencyProperty.Register(
            "CheckedBackground"
            , typeof(SolidColorBrush)
            , typeof(HSImageRadioButton)
            , new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 0x47, 0x7F, 0xB1))));

        public static readonly DependencyProperty CheckedBorderBrushProperty = DependencyProperty.Register(
            "CheckedBorderBrush"
            , typeof(SolidColorBrush)
            , typeof(HSImageRadioButton)
            , new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        // Mark - Properties
        public BitmapImage CheckedImage
        {
            // XAML and bindings call GetValue and SetValue directly, so logic added to these
            // wrappers would not run for them.
            get { return (BitmapImage)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public BitmapImage UncheckedImage
        {
            get { return (BitmapImage)GetValue(UncheckedImageProperty); }
            set { SetValue(UncheckedImageProperty, value); }
        }

        public int ImageSize
        {
            get { return (int)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }

        public CornerRadius BorderCornerRadius
        {
            get { return (CornerRadius)GetValue(BorderCornerRadiusProperty); }
            set { SetValue(BorderCornerRadiusProperty, value); }
        }

        public SolidColorBrush CheckedBackground
        {
            get { return (SolidColorBrush)GetValue(CheckedBackgroundProperty); }
            set { SetValue(CheckedBackgroundProperty, value); }
        }

        public SolidColorBrush CheckedBorderBrush
        {
            get { return (SolidColorBrush)GetValue(CheckedBorderBrushProperty); }
            set { SetValue(CheckedBorderBrushProperty, value); }
        }

        /// <summary>
        /// The registered names must match these property names for XAML to find them.
        /// </summary>
        public HSImageRadioButton()
        {
            InitializeComponent();
        }
    }
}

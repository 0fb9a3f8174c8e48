using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalsanix.Core.UI.Controls
{


    /// <summary>
    /// TextBox that tracks whether text has been entered and supports a label and a search mode
    /// </summary>
    public partial class HSSearchTextBox : TextBox
    {
        public static DependencyProperty LabelTextProperty;
        public static DependencyProperty LabelTextColorProperty;
        public static DependencyProperty SearchModeProperty;

        private static DependencyPropertyKey HasTextPropertyKey;
        public static DependencyProperty HasTextProperty;

        /// <summary>
        /// Creates a new instance of the HSSearchTextBox
        /// </summary>
        public HSSearchTextBox()
        {
            InitializeComponent();
        }


        static HSSearchTextBox()
        {

            //Bind Dependency Properties
            LabelTextProperty = DependencyProperty.Register(nameof(LabelText), typeof(string), typeof(HSSearchTextBox));
            LabelTextColorProperty = DependencyProperty.Register(nameof(LabelTextColor), typeof(Brush), typeof(HSSearchTextBox));
            SearchModeProperty = DependencyProperty.Register(nameof(SearchMode), typeof(SearchMode), typeof(HSSearchTextBox), new PropertyMetadata(SearchMode.Instant));
            HasTextPropertyKey = DependencyProperty.RegisterReadOnly(nameof(HasText), typeof(bool), typeof(HSSearchTextBox), new PropertyMetadata());
            HasTextProperty = HasTextPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(typeof(HSSearchTextBox), new FrameworkPropertyMetadata(typeof(HSSearchTextBox)));
        }
        #region Public Methods
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            HasText = this.Text.Length > 0;
        }
        #endregion

        #region Bound Properties

        #region LabelText
        /// <summary>
        /// Specifies the value for the LabelText property
        /// </summary>
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }
        #endregion

        #region LabelTextColor
        /// <summary>
        /// Specifies the value for the LabelTextColor propert
        /// </summary>
        public Brush LabelTextColor
        {
            get { return (Brush)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }
        #endregion

        #region SearchMode
        /// <summary>
        /// Specifies the value for the SearchMode property
        /// </summary>
        public SearchMode SearchMode
        {
            get { return (SearchMode)GetValue(SearchModeProperty); }
            set { SetValue(SearchModeProperty, value); }
        }
        #endregion

        #region HasText
        /// <summary>
        /// Specifies the value for the HasTextProperty
        /// </summary>
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            private set { SetValue(HasTextPropertyKey, value); }
        }
        #endregion

        #endregion
    }
}

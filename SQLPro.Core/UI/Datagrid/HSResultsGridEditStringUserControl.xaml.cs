using Jalsanix.Core.Extensions.MouseHorizontalWheel;
using Jalsanix.Core.Helpers;
using Jalsanix.Core.UI.Controls;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace SQLPro.Core.UI.Datagrid
{
    /// <summary>
    /// Interaction logic for HSResultsGridEditStringUserControl.xaml
    /// </summary>
    public partial class HSResultsGridEditStringUserControl : UserControl
    {
        /// <summary>
        /// Get or Set the text contents.
        /// </summary>
        public string TextContents
        {
            get
            {
                return QueryTextEditor.avalonTextEditor.Text;
            }
            set
            {
                var textValue = value;
                if (null == textValue) textValue = string.Empty;
                QueryTextEditor.avalonTextEditor.Text = textValue;

                var isJson = false;

                // Should check to see if the text is json so we can format it
                try
                {
                    // We want to validate certain criteria
                    if (textValue.Length >= 2)
                    {
                        if ((textValue.StartsWith("{") && textValue.EndsWith("}")) ||
                            (textValue.StartsWith("[") && textValue.EndsWith("]")))
                            isJson = true;
                    }
                }
                catch (Exception)
                {
                    isJson = false;
                }

                // Should we format this as JSON?
                if(isJson)
                {
                    // Get our json syntax definition
                    var highlightingDefinition = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("AvalonEditSQLProJson");

                    if (highlightingDefinition == null)
                    {
                        using (Stream s = Jalsanix.Core.Helpers.ResourceHelper.StreamForResourceNamed("AvalonEditSQLProJson.xshd"))
                        {
                            if (s == null)
                                throw new InvalidOperationException("Could not find embedded resource");

                            highlightingDefinition = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(XDocument.Load(s).CreateReader(), ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);

                            // Register highlighting. Do not throw an error if already registered.
                            try
                            {
                                ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.RegisterHighlighting("AvalonEditSQLProJson", new string[] { ".json" }, highlightingDefinition);
                            }
                            catch (Exception) { }
                        }
                    }

                    // Set our syntax highlighting
                    QueryTextEditor.avalonTextEditor.SyntaxHighlighting = highlightingDefinition;

                    try
                    {
                        QueryTextEditor.avalonTextEditor.FontFamily = new System.Windows.Media.FontFamily("Consolas");
                    }
                    catch(Exception) { }
                }
            }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public HSResultsGridEditStringUserControl()
        {
            InitializeComponent();

            this.QueryTextEditor.avalonTextEditor.WordWrap = true;

            MouseHorizontalWheelEnabler.AddMouseHorizontalWheelHandler(this, new RoutedEventHandler(MouseHorizontalWheel_Scroll));

            // We dis-like the dark dark dark default background.
            Jalsanix.Core.Theme theme = Jalsanix.Core.Theme.CurrentTheme;
            System.Drawing.Color themeColor = theme.BackgroundColor;
            System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(themeColor.A, themeColor.R, themeColor.G, themeColor.B);
            QueryTextEditor.avalonTextEditor.Background = new System.Windows.Media.SolidColorBrush(color);

            // Setup our text color
            themeColor = theme.PlainTextColor;
            color = System.Windows.Media.Color.FromArgb(themeColor.A, themeColor.R, themeColor.G, themeColor.B);
            QueryTextEditor.avalonTextEditor.Foreground = new System.Windows.Media.SolidColorBrush(color);

            QueryTextEditor.avalonTextEditor.FontFamily = new FontFamily(theme.Font.FontFamily.Name);
            QueryTextEditor.avalonTextEditor.FontSize = theme.Font.Size;
        }

        /// <summary>
        /// Vertical mousewheel with ALT down will scroll in our controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseHorizontalWheel_Scroll(object sender, EventArgs e)
        {
            if (!(e is MouseHorizontalWheelEventArgs)) return;

            MouseHorizontalWheelEventArgs mouseEventHorizontal = (e as MouseHorizontalWheelEventArgs);
            var scrollview = FindScrollViewer(this.QueryTextEditor.avalonTextEditor);

            double horizontalOffset = scrollview.HorizontalOffset;

            //USE Mouse Delta to Set ScrollView Offset 
            horizontalOffset -= mouseEventHorizontal.HorizontalDelta;

            scrollview.ScrollToHorizontalOffset(horizontalOffset);
        }

        /// <summary>
        /// Find the first ScrollViewer in the visual tree of the given element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private ScrollViewer FindScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer)
                return (element as ScrollViewer);

            for (int i = 0; i != System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); ++i)
            {
                ScrollViewer scrollViewer = FindScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(element, i));
                if (scrollViewer != null)
                    return scrollViewer;
            }

            return null;
        }
    }
}

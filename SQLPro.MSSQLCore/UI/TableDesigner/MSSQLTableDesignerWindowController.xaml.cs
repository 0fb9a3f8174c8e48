/*
 * Window that only loads its XAML, an empty grid. The constructor adds no state or handlers.
 */
using Jalsanix.Core;
using System.Windows;
using System.Windows.Controls;

namespace SQLPro.MSSQLCore.UI.TableDesigner
{
    /// <summary>
    /// Interaction logic for MSSQLTableDesignerWindowController.xaml
    /// </summary>
    public partial class MSSQLTableDesignerWindowController : Window
    {
        #region Constructor
        public MSSQLTableDesignerWindowController()
        {
            InitializeComponent();
        }
        #endregion
    }
}

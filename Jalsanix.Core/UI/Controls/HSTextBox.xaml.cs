/*
 * A TextBox subclass that loads its XAML markup; HSPasswordBox builds on it.
 */
using System.Windows.Controls;

namespace Jalsanix.Core.UI.Controls
{
    public partial class HSTextBox : TextBox
    {
        public HSTextBox()
        {
            InitializeComponent();
        }
    }
}

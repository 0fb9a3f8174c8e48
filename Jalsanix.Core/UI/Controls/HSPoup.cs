/*
 * A Popup that marks each mouse-down event it receives as handled, so the press stops routing at
 * the popup.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalsanix.Core.UI.Controls
{
    public class HSPoup : Popup
    {
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            MouseDown += HSPoup_MouseDown;
        }

        private void HSPoup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}

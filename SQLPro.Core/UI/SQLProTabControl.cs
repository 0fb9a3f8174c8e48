/*
 * Base of the pages the main tab strip hosts. The tab controller tells the page when its tab is
 * left and when it is shown again.
 */
using System.Windows.Controls;

namespace SQLPro.Core.UI
{
    public class SQLProTabControl : UserControl
    {
        public virtual void TabWillLoseFocus()
        {
        }

        public virtual void TabWillReceiveFocus()
        {
        }
    }
}

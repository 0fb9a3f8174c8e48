/*
 * Contract for objects that handle a WPF mouse double-click from its sender and event arguments.
 */
using System.Windows.Input;

namespace Jalsanix.Core.UI
{
    public interface ISQLProDatabaseTreeHasDoubleClick
    {
        void HandleDoubleClick(object sender, MouseButtonEventArgs e);
    }
}

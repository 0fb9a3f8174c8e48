/*
 * Base window for editing a connection; it holds no state, and its connection is null.
 */
using SQLPro.Core.Business;
using System.Windows;
using Jalsanix.Core.UI.Controls;
using System.Windows.Controls;
using Jalsanix.Core.UI;
using Jalsanix.Core.Business;

namespace SQLPro.Core.UI
{
    public class SQLProEditConnectionWindow : HSCustomWindow
    {
        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual SQLProDBC dbc { get { return null; } }

        #region Constructors
        public SQLProEditConnectionWindow()
        {
        }
        #endregion
    }
}

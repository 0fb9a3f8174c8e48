/*
 * Registers the MSSQL connection type: its title, the window for a new connection, and the sample
 * and recent-connection helpers. Each helper property builds a new object on every access.
 */
using System.Windows;
using System.Windows.Controls;
using Jalsanix.Core;
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.Core.UI;
using SQLPro.MSSQLCore.UI;
using SQLPro.Core.Business;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLConnectionRegistationModel : SQLProConnectionRegistrationObject
    {
        #region Overrides of SQLProConnectionRegistrationObject

        public sealed override SQLProEditConnectionWindow CreateNewConnectionWindow()
        {
            return new MSSQLConnectionWindowController();
        }

        public sealed override string Title
        {
            get
            {
                return "MSSQL";
            }
        }

        public sealed override ISQLProSampleHelper SampleHelper
        {
            get
            {
                return new MSSQLSampleHelper();
            }
        }

        public override SQLProRecentConnectionHelper RecentConnectionHelper
        {
            get
            {
                return new MSSQLRecentConnectionHelper();
            }
        }

		#endregion
	}
}

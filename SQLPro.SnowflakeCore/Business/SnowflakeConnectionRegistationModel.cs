/*
 * Registers Snowflake as a connection type, supplying the title "Snowflake", the window for a new
 * connection and a recent-connection helper, with no sample helper.
 */
using System.Windows;

using SQLPro.Core.UI;
using SQLPro.Core.UI.ConnectionScreen;
using Jalsanix.Core.Models;

namespace SQLPro.SnowflakeCore.Business
{
    public class SnowflakeConnectionRegistationModel : SQLProConnectionRegistrationObject
    {
        public override sealed SQLProEditConnectionWindow CreateNewConnectionWindow()
        {
            return new UI.SnowflakeConnectionWindowController();
        }

        public override sealed string Title => "Snowflake";
        public override sealed SQLPro.Core.Business.ISQLProSampleHelper SampleHelper => null;
        /// <summary>
        /// A new helper is created on every read of this property.
        /// </summary>
        public override SQLPro.Core.Business.SQLProRecentConnectionHelper RecentConnectionHelper => new SnowflakeRecentConnectionHelper();
    }
}

/*
 * Registers Postgres as a connection type under the title "Postgres", supplying its connection
 * window, its sample-database helper and its store of recent connections. Each property access
 * builds a new helper object.
 */
using SQLPro.Core.Business;
using SQLPro.Core.UI;
using SQLPro.Core.UI.ConnectionScreen;
using SQLPro.PostgresCore.UI;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresConnectionRegistationModel : SQLProConnectionRegistrationObject
    {
        public override sealed SQLProEditConnectionWindow CreateNewConnectionWindow() { return new PostgresConnectionWindowController(); }

        public override sealed string Title => "Postgres";

        public override sealed ISQLProSampleHelper SampleHelper => new PostgresSampleHelper();

        public override SQLProRecentConnectionHelper RecentConnectionHelper =>
            new PostgresRecentConnectionHelper();
    }
}

using Jalsanix.Core.Extensions;
using SQLPro.Core.Business;
using SQLPro.Core.Chilkat;

namespace SQLPro.Core.UI.ConnectionScreen
{
    public class SQLProConnectionModel
    {
        private SQLProRecentConnectionHelper connectionHelper;

        public string ConnectionId { get; set; }
        public string Alias { get; set; }
        public string ServerHost { get; set; }
        public uint DetectedPort { get; set; }
        public uint UserSpecifiedPort { get; set; }
        public string IpAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
        public bool RememberPassword { get; set; }

        public HSSSHTunnelModel SSHTunnelModel { get; set; }
        public bool PortOpen { get; set; }
        public string PingError { get; set; }
        public SQLProConnectionModelPingState PingState { get; set; }

        public bool IsSampleConnection { get; set; }

        /// <summary>
        /// Hold a refrence to our original dbc. This may have changed connections, however we need
        /// to know so that we can do an update to that connection. The only other option would be a 
        /// lookup by connection id once it has been connected successfully.
        /// </summary>
        public SQLProDBC dbc { get; set; }
        public SQLProRecentConnectionHelper ConnectionHelper
        {
            get
            {
                return connectionHelper;
            }
        }

        public SQLProConnectionModel(SQLProDBC dbc, SQLProRecentConnectionHelper connectionHelper)
        {
            this.ConnectionId = dbc.ConnectionId;
            this.Alias = dbc.Alias;
            this.ServerHost = dbc.Host;
            this.UserSpecifiedPort = dbc.Port;
            this.Username = dbc.Username;
            this.Password = dbc.Password;
            this.Database = dbc.Database;
            this.SSHTunnelModel = dbc.SSHTunnelModel;

            this.connectionHelper = connectionHelper;
            this.dbc = dbc;
        }

        public void UpdateWithModel(SQLProConnectionModel updateModel)
        {
        }
    }
}

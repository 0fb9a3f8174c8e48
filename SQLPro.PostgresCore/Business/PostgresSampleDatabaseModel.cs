/*
 * Turns a sample database description into Postgres connection details. Each read of dbc builds a
 * new details object marked as a sample. All of them share the fixed ConnectionId
 * PostgresSampleConnection, so a version event for that id reaches every one.
 */
using SQLPro.Core.Business;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresSampleDatabaseModel : SQLProSampleDatabaseModel
    {
        public PostgresSampleDatabaseModel(string alias, string host, uint port, string username, string password, string database)
            : base(alias, host, port, username, password, database) { }

        public override SQLProDBC dbc
        {
            get
            {
                return new PostgresDatabaseConnectionDetails()
                {
                    ConnectionId = "PostgresSampleConnection",
                    Alias = this.Alias,
                    Host = this.Host,
                    Username = this.Username,
                    Password = this.Password,
                    Database = this.Database,
                    Port = this.Port,
                    IsSampleDBC = true
                };
            }
        }
    }
}

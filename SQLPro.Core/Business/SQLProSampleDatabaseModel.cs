/*
 * Fixed details of a sample database. The values are set once through the constructor and only
 * subclasses may change them, and each subclass supplies the connection object for them through
 * dbc.
 */
using System;

namespace SQLPro.Core.Business
{
    public abstract class SQLProSampleDatabaseModel
    {
        public string Alias { get; protected set; }

        public string Host { get; protected set; }
        public UInt32 Port { get; protected set; }

        public string Username { get; protected set; }
        public string Password { get; protected set; }
        public string Database { get; protected set; }
        public abstract SQLProDBC dbc { get; }

        public SQLProSampleDatabaseModel(string alias, string host, UInt32 port, string username, string password, string database)
        {
            this.Alias = alias;
            this.Host = host;
            this.Port = port;
            this.Username = username;
            this.Password = password;
            this.Database = database;
        }
    }
}

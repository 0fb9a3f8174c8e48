/*
 * Converts a saved connection between SQLProConnectionDetails and SQLProDBC by copying fields in
 * one direction or the other, and hands the SSH part to SQLProSSHPersistenceModel. A missing SSH
 * tunnel on one side becomes null on the other. A present tunnel is copied into a newly created
 * object, so the two sides never share an SSH object.
 */
using SQLPro.Core.Business;
using System;
using System.Collections.Generic;

namespace SQLPro.Core.Models
{
    public class SQLProConnectionDetails
    {
        public String ConnectionId { get; set; }
        public String Alias { get; set; }
        public String Host { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String Database { get; set; }

        public UInt32 Port { get; set; }

        public Boolean RememberPassword { get; set; }
        public Boolean ReadOnlyIntent { get; set; }

        public SQLProSSHPersistenceModel SSHDetails { get; set; }

        public virtual void CopyFrom(SQLProDBC dbc)
        {
            // A null id is replaced with a new GUID string. ?? tests only for null, so an empty id
            // is copied as it is.
            this.ConnectionId = dbc.ConnectionId ?? System.Guid.NewGuid().ToString();
            this.Alias = dbc.Alias;
            this.Host = dbc.Host;
            this.Username = dbc.Username;
            this.Password = dbc.Password;
            this.RememberPassword = dbc.RememberPassword;
            this.ReadOnlyIntent = dbc.IsReadOnlyIntent;
            this.Database = dbc.Database;
            this.Port = dbc.Port;

            if (dbc.SSHTunnelModel == null)
            {
                this.SSHDetails = null;
                return;
            }

            this.SSHDetails = new Models.SQLProSSHPersistenceModel();
            this.SSHDetails.CopyFrom(dbc.SSHTunnelModel);
        }

        public virtual void CopyTo(SQLProDBC dbc)
        {
            // The same null-only rule applies in this direction, so a null id produces a different
            // GUID on each call.
            dbc.ConnectionId = this.ConnectionId ?? System.Guid.NewGuid().ToString();
            dbc.Alias = this.Alias;
            dbc.Host = this.Host;
            dbc.Username = this.Username;
            dbc.Password = this.Password;
            dbc.RememberPassword = this.RememberPassword;
            dbc.IsReadOnlyIntent = this.ReadOnlyIntent;
            dbc.Database = this.Database;
            dbc.Port = this.Port;

            // Returns early so that dbc has no tunnel object at all when there are no SSH details.
            if (this.SSHDetails == null)
            {
                dbc.SSHTunnelModel = null;
                return;
            }

            dbc.SSHTunnelModel = new Chilkat.HSSSHTunnelModel();
            this.SSHDetails.CopyTo(dbc.SSHTunnelModel);
        }
    }
}

/*
 * Holds a connection's SSH tunnel settings as plain properties and copies them field by field to
 * and from an HSSSHTunnelModel. CopyFrom and CopyTo handle the same seven values in the same
 * order, so any property added here must be added to both methods to survive a save and load.
 */
using Newtonsoft.Json;
using SQLPro.Core.Chilkat;
using System;

namespace SQLPro.Core.Models
{
    public class SQLProSSHPersistenceModel
    {
        #region SSH Variables
        public String SSHHostName { get; set; }
        public String SSHPassword { get; set; }
        public Boolean SSHRememberPassword { get; set; }
        public String SSHUsername { get; set; }

        public int SSHPort { get; set; }
        public String SSHPrivateKey { get; set; }
        public String SSHPrivateKeyPassword { get; set; }
        #endregion

        /// <summary>
        /// The argument is dereferenced at once, so the caller must pass a model;
        /// SQLProConnectionDetails creates one before every call.
        /// </summary>
        public void CopyFrom(HSSSHTunnelModel sshTunnelModel)
        {
            this.SSHHostName = sshTunnelModel.SSHHostName;
            this.SSHUsername = sshTunnelModel.SSHUsername;
            this.SSHPassword = sshTunnelModel.SSHPassword;
            this.SSHRememberPassword = sshTunnelModel.SSHRememberPassword;
            this.SSHPort = sshTunnelModel.SSHPort;
            this.SSHPrivateKey = sshTunnelModel.SSHPrivateKey;
            this.SSHPrivateKeyPassword = sshTunnelModel.SSHPrivateKeyPassword; 
        }

        public void CopyTo(HSSSHTunnelModel sshTunnelModel)
        {
            sshTunnelModel.SSHHostName = this.SSHHostName;
            sshTunnelModel.SSHUsername = this.SSHUsername;
            sshTunnelModel.SSHPassword = this.SSHPassword;
            sshTunnelModel.SSHRememberPassword = this.SSHRememberPassword;
            sshTunnelModel.SSHPort = this.SSHPort;
            sshTunnelModel.SSHPrivateKey = this.SSHPrivateKey;
            sshTunnelModel.SSHPrivateKeyPassword = this.SSHPrivateKeyPassword;
        }
    }
}

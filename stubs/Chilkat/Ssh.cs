/*
 * Stands in for Chilkat.Ssh of the Chilkat .NET component (not served on NuGet), for the one use
 * the program makes of it: connect, read the server's identification, banner and login methods,
 * disconnect. The work is done by SSH.NET through SshServerProbe, which closes its connection
 * once it has read them, so Disconnect has nothing left to close.
 */
using System;

namespace Chilkat
{
    public class Ssh
    {
        private readonly ComponentLog log = new ComponentLog();
        private SshServerProbe probe;

        public int ConnectTimeoutMs { get; set; }

        public bool LastMethodSuccess { get; private set; }

        public string LastErrorText
        {
            get { return this.log.Text; }
        }

        public string UserAuthBanner
        {
            get { return this.probe?.UserAuthBanner ?? string.Empty; }
        }

        public string ServerIdentifier
        {
            get { return this.probe?.ServerIdentifier ?? string.Empty; }
        }

        public bool Connect(string hostname, int port)
        {
            this.log.Begin("Connect");
            var newProbe = new SshServerProbe();
            this.LastMethodSuccess = newProbe.Run(hostname, port, this.ConnectTimeoutMs, this.log);
            this.probe = this.LastMethodSuccess ? newProbe : null;
            return this.LastMethodSuccess;
        }

        /// <summary>
        /// The login methods the server offers, comma separated, e.g. "publickey,password".
        /// </summary>
        public string GetAuthMethods()
        {
            this.log.Begin("GetAuthMethods");
            this.LastMethodSuccess = this.probe != null;
            if (this.probe == null)
            {
                this.log.Error("Not connected.");
                return null;
            }

            return string.Join(",", this.probe.AuthMethods);
        }

        public void Disconnect()
        {
            this.log.Begin("Disconnect");
            this.probe = null;
        }
    }
}

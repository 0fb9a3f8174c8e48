/*
 * Stands in for Chilkat.SshTunnel of the Chilkat .NET component (not served on NuGet): an SSH
 * connection that forwards a local port to a host and port seen from the SSH server, done by
 * SSH.NET. Connect reaches the server and reads its host key without signing in, so the caller can
 * check HostKeyFingerprint before any credential is sent; each Authenticate call then opens the
 * signed-in connection, which is accepted only from a server showing that same host key.
 * BeginAccepting listens on 127.0.0.1, where the program's clients connect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Renci.SshNet;

namespace Chilkat
{
    public class SshTunnel
    {
        private readonly ComponentLog log = new ComponentLog();
        private readonly object lockObject = new object();
        private readonly object logLock = new object();
        private readonly StringBuilder acceptLog = new StringBuilder();
        private readonly StringBuilder tunnelLog = new StringBuilder();
        private string hostname;
        private int port;
        private SshClient client;
        private ForwardedPort forwardedPort;
        private int acceptedClients;

        public string DebugLogFilePath
        {
            get { return this.log.DebugLogFilePath; }
            set { this.log.DebugLogFilePath = value; }
        }

        public bool KeepAcceptLog { get; set; }
        public bool KeepTunnelLog { get; set; }
        public int ConnectTimeoutMs { get; set; }

        /// <summary>
        /// 0, the only value the program sets, means no idle timeout, which is how SSH.NET's
        /// forwarding behaves.
        /// </summary>
        public int IdleTimeoutMs { get; set; }

        /// <summary>
        /// True forwards as a SOCKS proxy; false forwards to DestHostname:DestPort.
        /// </summary>
        public bool DynamicPortForwarding { get; set; }
        public string DestHostname { get; set; }
        public int DestPort { get; set; }

        /// <summary>
        /// Set by Connect; see SshServerProbe.Fingerprint for the form.
        /// </summary>
        public string HostKeyFingerprint { get; private set; }

        public string AcceptLog
        {
            get { lock (logLock) { return this.acceptLog.ToString(); } }
        }

        public string TunnelLog
        {
            get { lock (logLock) { return this.tunnelLog.ToString(); } }
        }

        public bool Connect(string hostname, int port)
        {
            this.log.Begin("Connect");
            var probe = new SshServerProbe();
            if (!probe.Run(hostname, port, this.ConnectTimeoutMs, this.log))
                return false;

            this.hostname = hostname;
            this.port = port;
            this.HostKeyFingerprint = probe.HostKeyFingerprint;
            return true;
        }

        public bool AuthenticatePw(string login, string password)
        {
            this.log.Begin("AuthenticatePw");
            return this.SignIn(login, () => new AuthenticationMethod[] { new PasswordAuthenticationMethod(login, password ?? string.Empty) });
        }

        /// <summary>
        /// Signs in with the key, adding the password where the server asks for both. The key must
        /// hold its private part.
        /// </summary>
        public bool AuthenticatePwPk(string username, string password, SshKey privateKey)
        {
            this.log.Begin("AuthenticatePwPk");
            if (privateKey == null || privateKey.PrivateKey == null)
            {
                this.log.Error("The key holds no private key, so it cannot sign in.");
                return false;
            }

            return this.SignIn(username, () =>
            {
                var methods = new List<AuthenticationMethod>() { new PrivateKeyAuthenticationMethod(username, privateKey.PrivateKey) };
                if (!string.IsNullOrEmpty(password))
                    methods.Add(new PasswordAuthenticationMethod(username, password));
                return methods.ToArray();
            });
        }

        private bool SignIn(string username, Func<AuthenticationMethod[]> createMethods)
        {
            if (this.HostKeyFingerprint == null)
            {
                this.log.Error("Not connected.");
                return false;
            }

            SshClient newClient = null;
            try
            {
                var connectionInfo = SshServerProbe.CreateConnectionInfo(this.hostname, this.port, username, this.ConnectTimeoutMs, createMethods());
                newClient = new SshClient(connectionInfo);
                newClient.HostKeyReceived += (sender, e) => e.CanTrust = SshServerProbe.Fingerprint(e) == this.HostKeyFingerprint;
                newClient.Connect();
            }
            catch (Exception ex)
            {
                this.log.Error(String.Format("Failed to sign in to {0}:{1} as {2}: {3}", this.hostname, this.port, username, ex.Message));
                newClient?.Dispose();
                return false;
            }

            lock (lockObject)
            {
                this.client?.Dispose();
                this.client = newClient;
            }
            this.log.Info(String.Format("Signed in to {0}:{1} as {2}", this.hostname, this.port, username));
            return true;
        }

        public bool BeginAccepting(int listenPort)
        {
            this.log.Begin("BeginAccepting");
            lock (lockObject)
            {
                if (this.client == null || !this.client.IsConnected)
                {
                    this.log.Error("Not signed in.");
                    return false;
                }

                ForwardedPort newPort = null;
                bool added = false;
                try
                {
                    newPort = this.DynamicPortForwarding
                        ? new ForwardedPortDynamic("127.0.0.1", (uint)listenPort)
                        : new ForwardedPortLocal("127.0.0.1", (uint)listenPort, this.DestHostname, (uint)this.DestPort);
                    newPort.RequestReceived += (sender, e) =>
                    {
                        Interlocked.Increment(ref this.acceptedClients);
                        lock (logLock)
                        {
                            if (this.KeepAcceptLog)
                                this.acceptLog.AppendLine(String.Format("Accepted a client from {0}:{1}", e.OriginatorHost, e.OriginatorPort));
                        }
                    };
                    newPort.Exception += (sender, e) =>
                    {
                        lock (logLock)
                        {
                            if (this.KeepTunnelLog)
                                this.tunnelLog.AppendLine(e.Exception.Message);
                        }
                        this.log.Info("Tunnel: " + e.Exception.Message);
                    };

                    this.client.AddForwardedPort(newPort);
                    added = true;
                    newPort.Start();
                }
                catch (Exception ex)
                {
                    this.log.Error(String.Format("Failed to listen on 127.0.0.1:{0}: {1}", listenPort, ex.Message));
                    if (newPort != null)
                    {
                        if (added)
                            this.client.RemoveForwardedPort(newPort);
                        newPort.Dispose();
                    }
                    return false;
                }

                this.forwardedPort = newPort;
                Interlocked.Exchange(ref this.acceptedClients, 0);
            }

            this.log.Info(String.Format("Forwarding 127.0.0.1:{0} to {1}:{2}", listenPort, this.DestHostname, this.DestPort));
            return true;
        }

        /// <summary>
        /// Stops listening for new clients; SSH.NET waits (up to the connect timeout) for clients
        /// already forwarded to finish.
        /// </summary>
        public void StopAccepting(bool waitForThread)
        {
            this.log.Begin("StopAccepting");
            ForwardedPort current;
            lock (lockObject)
            {
                current = this.forwardedPort;
            }

            if (current != null && current.IsStarted)
                current.Stop();
        }

        /// <summary>
        /// Closes every forwarded client that is still open and returns how many clients the
        /// listener had accepted.
        /// </summary>
        public int DisconnectAllClients(bool waitForThreads)
        {
            this.log.Begin("DisconnectAllClients");
            ForwardedPort current;
            lock (lockObject)
            {
                current = this.forwardedPort;
                this.forwardedPort = null;
                if (current != null)
                    this.client?.RemoveForwardedPort(current);
            }

            current?.Dispose();
            return Interlocked.Exchange(ref this.acceptedClients, 0);
        }

        /// <summary>
        /// Closes the SSH connection and anything still forwarded over it; false when there was
        /// none open.
        /// </summary>
        public bool CloseTunnel(bool waitForThreads)
        {
            this.log.Begin("CloseTunnel");
            ForwardedPort currentPort;
            SshClient currentClient;
            lock (lockObject)
            {
                currentPort = this.forwardedPort;
                currentClient = this.client;
                this.forwardedPort = null;
                this.client = null;
            }

            currentPort?.Dispose();
            if (currentClient == null)
                return false;

            bool wasConnected = currentClient.IsConnected;
            currentClient.Dispose();
            return wasConnected;
        }
    }
}

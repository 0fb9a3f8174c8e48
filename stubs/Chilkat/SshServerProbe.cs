/*
 * Part of the stand-in for the Chilkat .NET component: opens an SSH connection without signing in,
 * through SSH.NET, to learn what Chilkat's Connect reports before authentication: the host key
 * fingerprint, the server's version text, its login banner and the login methods it offers. The
 * methods are learnt by offering SSH.NET one placeholder per known method name: SSH.NET calls only
 * those the server lists, and each one records its name and fails without sending anything.
 */
using System;
using System.Collections.Generic;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Chilkat
{
    internal class SshServerProbe
    {
        private static readonly string[] KnownMethods = { "publickey", "password", "keyboard-interactive", "hostbased", "gssapi-with-mic" };

        public string HostKeyFingerprint { get; private set; }
        public string ServerIdentifier { get; private set; }
        public string UserAuthBanner { get; private set; }
        public List<string> AuthMethods { get; private set; }

        /// <summary>
        /// Key type, key size and the SHA-256 fingerprint, e.g. "ssh-ed25519 256 SHA256:abc...".
        /// </summary>
        public static string Fingerprint(HostKeyEventArgs e)
        {
            return String.Format("{0} {1} SHA256:{2}", e.HostKeyName, e.KeyLength, e.FingerPrintSHA256);
        }

        public static ConnectionInfo CreateConnectionInfo(string hostname, int port, string username, int connectTimeoutMs, params AuthenticationMethod[] methods)
        {
            var connectionInfo = new ConnectionInfo(hostname, port, username, methods);
            if (connectTimeoutMs > 0)
                connectionInfo.Timeout = TimeSpan.FromMilliseconds(connectTimeoutMs);
            return connectionInfo;
        }

        /// <summary>
        /// True when the server was reached and its host key read, whether or not it lets the
        /// anonymous probe in.
        /// </summary>
        public bool Run(string hostname, int port, int connectTimeoutMs, ComponentLog log)
        {
            var offered = new List<string>();
            var methods = new List<AuthenticationMethod>();
            foreach (var name in KnownMethods)
                methods.Add(new ListedMethod(name, offered));

            try
            {
                var connectionInfo = CreateConnectionInfo(hostname, port, "anonymous", connectTimeoutMs, methods.ToArray());
                connectionInfo.AuthenticationBanner += (sender, e) => this.UserAuthBanner = e.BannerMessage;

                using (var client = new SshClient(connectionInfo))
                {
                    client.HostKeyReceived += (sender, e) =>
                    {
                        this.HostKeyFingerprint = Fingerprint(e);
                        e.CanTrust = true;
                    };

                    try
                    {
                        client.Connect();
                        client.Disconnect();
                    }
                    catch (SshAuthenticationException)
                    {
                        // Expected: the placeholders never sign in.
                    }

                    this.ServerIdentifier = connectionInfo.ServerVersion;
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Failed to connect to {0}:{1}: {2}", hostname, port, ex.Message));
                return false;
            }
            finally
            {
                foreach (var method in methods)
                    method.Dispose();
            }

            if (this.HostKeyFingerprint == null)
            {
                log.Error(String.Format("{0}:{1} sent no host key.", hostname, port));
                return false;
            }

            this.AuthMethods = offered;
            log.Info(String.Format("Connected to {0}:{1} ({2}), host key {3}, login methods {4}",
                hostname, port, this.ServerIdentifier, this.HostKeyFingerprint, string.Join(",", offered)));
            return true;
        }

        private sealed class ListedMethod : AuthenticationMethod
        {
            private readonly string name;
            private readonly List<string> offered;

            public ListedMethod(string name, List<string> offered) : base("anonymous")
            {
                this.name = name;
                this.offered = offered;
            }

            public override string Name
            {
                get { return this.name; }
            }

            public override AuthenticationResult Authenticate(Session session)
            {
                this.offered.Add(this.name);
                return AuthenticationResult.Failure;
            }
        }
    }
}

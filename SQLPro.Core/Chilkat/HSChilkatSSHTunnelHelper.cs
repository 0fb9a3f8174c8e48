/*
 * Opens a local port forward through an SSH server to a database host using Chilkat. Connect
 * probes each host:port once per process for its advertised login methods, then opens the tunnel
 * connection. It checks the server fingerprint against the encrypted store or asks the caller's
 * delegate, signs in by key then password, and starts listening on a random local port. Every
 * failure stores an HSChilkatSSHTunnelHelperError in Error and returns false.
 * SQLProSSHFingerprintHelper is the store: one encrypted JSON map from "host:port" to fingerprint
 * in the user's profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SQLPro.Core.Chilkat
{
    /// <summary>
    /// Carries a message plus an optional code and extra data; the one-argument constructor gives
    /// code 0 and no UserInfo.
    /// </summary>
    public class HSChilkatSSHTunnelHelperError
    {
        public const string SSHTunnelHostDataKey = "com.jalsanix.sqlpro.sshtunnel.hostdatakey";
        public const string SSHTunnelFingerprintKey = "com.jalsanix.sqlpro.sshtunnel.fingerprintkey";

        /// <summary>
        /// Set by CheckHostKey when the fingerprint is neither stored nor accepted; UserInfo then
        /// holds the fingerprint as UTF-8 bytes and as a string under the two keys above.
        /// </summary>
        public const int SSHTunnelUnknownFingerprintErrorCode = 1024;

        public string ErrorMessage { get; internal set; }
        public Dictionary<string, object> UserInfo { get; internal set; }
        public int ErrorCode { get; internal set; }

        public HSChilkatSSHTunnelHelperError(string errorMessage) : this(errorMessage, 0, null)
        {

        }

        public HSChilkatSSHTunnelHelperError(string errorMessage, int errorCode, Dictionary<string, object> userInfo)
        {
            this.ErrorMessage = errorMessage;
            this.ErrorCode = errorCode;
            this.UserInfo = userInfo;
        }
    }

    /// <summary>
    /// Settings for one tunnel; Connect treats an SSHPort of 0 as port 22.
    /// </summary>
    public class HSSSHTunnelModel
    {
        public string SSHHostName { get; set; }
        public string SSHPassword { get; set; }
        public bool SSHRememberPassword { get; set; }
        public string SSHUsername { get; set; }
        public int SSHPort { get; set; }
        public string ForwardToHost { get; set; }
        public int ForwardToPort { get; set; }
        public string SSHPrivateKey { get; set; }
        public string SSHPrivateKeyPassword { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property, and all are strings, ints or a bool, so setting a
        /// property on the copy leaves the original unchanged.
        /// </summary>
        public HSSSHTunnelModel Clone()
        {
            return this.MemberwiseClone() as HSSSHTunnelModel;
        }

        /// <summary>
        /// The SSH server and user the tunnel goes through, so connections through different
        /// tunnels tell apart.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ssh://{0}@{1}:{2}", SSHUsername ?? "", SSHHostName ?? "", SSHPort.ToString());
        }
    }

    /// <summary>
    /// Store for accepted fingerprints keyed by host and port; the static constructor of
    /// HSChilkatSSHTunnelHelper installs SQLProSSHFingerprintHelper as the one used.
    /// </summary>
    public interface HSChilkatSSHFingerprintDelegate
    {
        string SSHTunnelKeyForHost(HSChilkatSSHTunnelHelper tunnelHelper, string host, uint port);
        void SSHTunnelAddKeyForHost(HSChilkatSSHTunnelHelper tunnelHelper, string fingerprintString, string host, uint port);
        void SSHTunnelClearAllFingerprints();
    }

    public class HSChilkatSSHTunnelHelper
    {
        public HSSSHTunnelModel TunnelModel { get; internal set; }

        public HSChilkatSSHTunnelHelperError Error { get; internal set; }

        public int LocalPort { get; internal set; }

        /// <summary>
        /// When true, Connect skips CheckHostKey entirely.
        /// </summary>
        public bool IgnoreHostKey { get; set; }

        /// <summary>
        /// Shared by all helpers, so local ports come from one sequence.
        /// </summary>
        private static Random random = new Random();
        global::Chilkat.SshTunnel sshTunnel;

        /// <summary>
        /// Optional; when null, a fingerprint not already stored always fails CheckHostKey unless
        /// IgnoreHostKey is set.
        /// </summary>
        HSChilkatSSHTunnelHelperDelegate Delegate;

        /// <summary>
        /// Walks the non-empty error elements in document order, starting each search after the
        /// previous match, until SearchForTag fails or limit texts are gathered, then joins them
        /// with CRLF. XML that cannot be parsed gives an empty string. The limit is checked after
        /// each add, so 0 behaves like 1.
        /// </summary>
        private static string ErrorFromXMLString(string xmlString, uint limit)
        {
            var xml = new global::Chilkat.Xml();
            if (!xml.LoadXml(xmlString))
            {
                return string.Empty;
            }

            global::Chilkat.Xml root = xml.GetRoot();
            global::Chilkat.Xml child = null;
            global::Chilkat.Xml start = null;
            child = root.SearchForTag(start, "error");

            List<string> results = new List<string>();
            while (root.LastMethodSuccess)
            {
                if (child != null && child.Content.Length > 0)
                {
                    results.Add(child.Content);
                    if (results.Count >= limit)
                    {
                        break;
                    }
                }

                start = child;
                child = root.SearchForTag(start, "error");
            }

            return string.Join("\r\n", results);
        }

        /// <summary>
        /// Validates an SSH private key (putty or otherwise)
        /// </summary>
        /// <param name="privateKeyString">Private Key</param>
        /// <param name="errorMessage">An error message to display if any.</param>
        /// <param name="errorXML">Xml version of the error.</param>
        /// <returns>true if successful, false otherwise.</returns>
        public static bool ValidateSSHPrivateKey(string privateKeyString, string privateKeyPassword, out string errorMessage, out string errorXML)
        {
            errorMessage = string.Empty;
            errorXML = String.Empty;

            // A new GUID per call keeps concurrent validations from sharing Chilkat's debug log
            // file, which is read back only when every format fails.
            var tempLogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), String.Format("ckosshkey-{0}.txt", System.Guid.NewGuid().ToString()));
            var sshKey = new global::Chilkat.SshKey();

            // Tell Chilkat to log
            sshKey.DebugLogFilePath = tempLogPath;

            sshKey.Password = privateKeyPassword;

            // An empty key returns false with both outputs still empty.
            if (string.IsNullOrEmpty(privateKeyString))
            {
                return false;
            }

            // Formats are tried in order: PuTTY private, RFC 4716 public, OpenSSH private, OpenSSH
            // public, and && stops at the first that loads. errorMessage and errorXML come from
            // the PuTTY attempt, so they can be non-empty even when the method returns true.
            bool success = true;

            // Check to see if its a putty key
            if (!sshKey.FromPuttyPrivateKey(privateKeyString))
            {
                // It won't be unless its a private or public.
                errorXML = sshKey.LastErrorXml;
                errorMessage = ErrorFromXMLString(errorXML, 1) ?? string.Empty;

                // Try private
                if (!sshKey.FromRfc4716PublicKey(privateKeyString) &&
                        !sshKey.FromOpenSshPrivateKey(privateKeyString) &&
                        !sshKey.FromOpenSshPublicKey(privateKeyString))
                {
                    // Tell the caller this was a failure
                    success = false;

                    string tempLog = System.IO.File.ReadAllText(tempLogPath);

                    Jalsanix.Core.HSLogHelper.LogWarningFormat("HSChilkatSSHTunnelHelper:ValidateSSHPrivateKey - Error: failed to load private key (will not be able to use publickey auth. Log:\r\n{0}.", tempLog);
                }
            }

            return success;
        }

        /// <summary>
        /// Static and shared by every helper; the private setter means only this class assigns it,
        /// in the static constructor.
        /// </summary>
        private static HSChilkatSSHFingerprintDelegate _fingerprintDelegate = null;
        public static HSChilkatSSHFingerprintDelegate FingerprintDelegate
        {
            get { return _fingerprintDelegate; }
            private set
            {
                _fingerprintDelegate = value;
            }
        }

        // Static cache cleared every time app is launched of Hosts and their supported auth modes
        // This allow us to only perform authentication once ever time a new host is encountered.
        private static Dictionary<string, List<string>> hostAuthenticationModeCache = new Dictionary<string, List<string>>();

        /// <summary>
        /// Runs once before the type is first used; if Unlock throws, the type fails to initialise
        /// and every later use raises TypeInitializationException.
        /// </summary>
        static HSChilkatSSHTunnelHelper()
        {
            // Ensure our license is unlocked
            HSChilkatLicenseHelper.Unlock();

            HSChilkatSSHTunnelHelper.FingerprintDelegate = new SQLProSSHFingerprintHelper();
        }

        public HSChilkatSSHTunnelHelper(HSSSHTunnelModel tunnelModel) : this(tunnelModel, null)
        {

        }

        public HSChilkatSSHTunnelHelper(HSSSHTunnelModel tunnelModel, HSChilkatSSHTunnelHelperDelegate Delegate)
        {
            this.TunnelModel = tunnelModel;
            this.Delegate = Delegate;
        }

        public bool Connect()
        {
            // Should be the default
            int port = 22;

            // SSHPort 0 means unset and falls back to 22.
            if (this.TunnelModel.SSHPort != 0)
                port = this.TunnelModel.SSHPort;

            // Local variables to save trips to the cache
            List<string> possibleAuthenticationMethods = null;

            // The cache maps "host:port" to trimmed lower-case method names for the life of the
            // process. Locking on it for the whole probe makes concurrent Connects wait, so each
            // host:port is probed once. A null host name with the default port keys as ":22".
            lock (hostAuthenticationModeCache)
            {
                // Generate a cache key
                var cacheKey = String.Format("{0}:{1}", this.TunnelModel.SSHHostName ?? String.Empty, port);
                // Do we already have a cache for that host?
                if (hostAuthenticationModeCache.ContainsKey(cacheKey))
                // Yes - we know what host key to accept already
                {
                    possibleAuthenticationMethods = hostAuthenticationModeCache[cacheKey];
                }

                // Did we not find an authentication mode?
                if (possibleAuthenticationMethods == null)
                {
                    // Create a temp ssh connection
                    var ssh = new global::Chilkat.Ssh();

                    // 10 seconds to connect.
                    ssh.ConnectTimeoutMs = 10000;

                    // A short-lived probe connection, separate from the tunnel; on failure nothing
                    // is cached, so the next Connect probes again.
                    if (!ssh.Connect(this.TunnelModel.SSHHostName, port))
                    {
                        this.Error = new HSChilkatSSHTunnelHelperError(String.Format("Failed to initialize a connection with {0}:{1}.",
                            this.TunnelModel.SSHHostName,
                            port));

                        Jalsanix.Core.HSLogHelper.LogWarningFormat("HSChilkatSSHTunnelHelper:connect ssh connect log:\r\n{0}.", ssh.LastErrorText);

                        return false;
                    }

                    Jalsanix.Core.HSLogHelper.LogInfoFormat("HSChilkatSSHTunnelHelper:connect has banner [{0}], identifier: [{1}]",
                        string.IsNullOrEmpty(ssh.UserAuthBanner) ? "<empty>" : ssh.UserAuthBanner,
                        string.IsNullOrEmpty(ssh.ServerIdentifier) ? "<empty>" : ssh.ServerIdentifier);


                    // Returns a comma-separated list, so "publickey, Password" becomes
                    // ["publickey", "password"], matching the lower-case names Authenticate looks
                    // for.
                    string supportedAuthMethods = ssh.GetAuthMethods();
                    if (!ssh.LastMethodSuccess)
                    {
                        this.Error = new HSChilkatSSHTunnelHelperError(String.Format("Failed to get the authentication methods of {0}:{1}.",
                            this.TunnelModel.SSHHostName,
                            port));

                        Jalsanix.Core.HSLogHelper.LogWarningFormat("HSChilkatSSHTunnelHelper:connect GetAuthMethods failed with error:\r\n{0}", ssh.LastErrorText);
                        return false;
                    }
                    ssh.Disconnect();

                    List<string> authModes = new List<string>();
                    foreach (string authMethod in supportedAuthMethods.Split(','))
                    {
                        var trimmedLowerCase = authMethod.Trim().ToLower();

                        // We might as well make this case insensitive
                        authModes.Add(trimmedLowerCase);
                    }

                    // Cached until the process ends, so methods the server changes later are not
                    // seen.
                    possibleAuthenticationMethods = authModes;

                    // Now cache the possible authentication modes if we can
                    hostAuthenticationModeCache[cacheKey] = possibleAuthenticationMethods;

                    // Log for debugging
                    Jalsanix.Core.HSLogHelper.LogInfoFormat("HSChilkatSSHTunnelHelper:connect - got auth methods from ssh server. ({0})",
                        string.Join("|", possibleAuthenticationMethods));
                }
            }

            // Failing validation of the host to authenticate with still? We'll try our best then!
            if (possibleAuthenticationMethods == null)
                possibleAuthenticationMethods = new List<string>();

            // The tunnel connection; the probe above has already disconnected, so this is a second
            // connection to the same server.
            sshTunnel = new global::Chilkat.SshTunnel();

            string debugLogFile = null;
            try
            {
                // Chilkat's debug log goes to the app log folder, or the temp folder, under a GUID
                // name made per Connect; AppendLog copies it into the app log on failure.
                debugLogFile = this.GetLogDirectory();
                if (!string.IsNullOrEmpty(debugLogFile) && System.IO.Directory.Exists(debugLogFile))
                    debugLogFile = Path.Combine(debugLogFile, String.Format("ckosshtunnel-{0}.txt", System.Guid.NewGuid().ToString()));
            }
            catch (Exception ex)
            {
                Jalsanix.Core.HSLogHelper.LogWarning("HSChilkatSSHTunnelHelper:connect - failed to get log file path.", ex);
                debugLogFile = null;
            }

            sshTunnel.DebugLogFilePath = debugLogFile;
            // Keeps accept and tunnel logs in memory so Disconnect can read AcceptLog and
            // TunnelLog.
            sshTunnel.KeepAcceptLog = true;
            sshTunnel.KeepTunnelLog = true;

            // 10 seconds to connect.
            sshTunnel.ConnectTimeoutMs = 10000;

            // No idle timeout
            sshTunnel.IdleTimeoutMs = 0;

            if (!sshTunnel.Connect(this.TunnelModel.SSHHostName, port))
            {
                this.Error = new HSChilkatSSHTunnelHelperError(String.Format("HSChilkatSSHTunnelHelper:connect - Failed to initialize a connection with {0}:{1}.",
                    this.TunnelModel.SSHHostName,
                    port));

                this.AppendLog();

                return false;
            }

            // Authenticate
            // First check the host
            HSChilkatSSHTunnelHelperError hostKeyError = null;
            // The host check runs before Authenticate, so no credentials are sent until the
            // fingerprint is stored or accepted, unless IgnoreHostKey is set.
            if (!this.IgnoreHostKey && !this.CheckHostKey(this.TunnelModel.SSHHostName, port, out hostKeyError))
            {
                if (hostKeyError != null)
                {
                    this.Error = hostKeyError;
                }
                else
                {
                    this.Error = new HSChilkatSSHTunnelHelperError(String.Format("HSChilkatSSHTunnelHelper:connect - Failed validate host key.",
                   this.TunnelModel.SSHHostName,
                   port));
                }

                this.AppendLog();

                return false;
            }

            HSChilkatSSHTunnelHelperError authenticateError = null;
            if (!this.Authenticate(possibleAuthenticationMethods, out authenticateError))
            {
                this.Error = new HSChilkatSSHTunnelHelperError(String.Format("HSChilkatSSHTunnelHelper:connect - Failed to authenticate against remote server.", port));

                this.AppendLog();

                return false;
            }

            // Now forward to the port
            sshTunnel.DynamicPortForwarding = false;
            // Static forwarding: each client on the local port is carried to
            // ForwardToHost:ForwardToPort as seen from the SSH server.
            sshTunnel.DestPort = this.TunnelModel.ForwardToPort;
            sshTunnel.DestHostname = this.TunnelModel.ForwardToHost;

            // Figure out a port to forward to.
            this.LocalPort = this.RandomNumberBetween(1024, 65535);

            // Now do it
            if (!sshTunnel.BeginAccepting(this.LocalPort))
            {
                // The random port, from 1024 to 65534, is not checked for being free first, so one
                // already in use ends here with no retry.
                this.Error = new HSChilkatSSHTunnelHelperError(String.Format("HSChilkatSSHTunnelHelper:connect - Tunnel failed to begin accepting connections.", port));
                this.AppendLog();
                return false;
            }

            // Ok - at this point we're done, right.
            return true;
        }

        /// <summary>
        /// Locks on the instance so overlapping calls close the tunnel once, and clearing sshTunnel
        /// makes a second call a no-op. Listening stops first, then clients are dropped, then the
        /// tunnel closes.
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                if (sshTunnel != null)
                {
                    string acceptLog = sshTunnel.AcceptLog;
                    string tunnelLog = sshTunnel.TunnelLog;

                    sshTunnel.StopAccepting(true);

                    int numRemoved = sshTunnel.DisconnectAllClients(true);

                    bool closedTunnel = sshTunnel.CloseTunnel(true);

                    Jalsanix.Core.HSLogHelper.LogInfoFormat("HSChilkatSSHTunnelHelper:Disconnect - closeTunnel success: {0}", closedTunnel ? "Yes" : "No");

                    sshTunnel = null;
                }
            }
        }

        /// <summary>
        /// Falls back to the temp folder when LogFolderPath is empty or reading it throws; if only
        /// directory creation throws, the log folder path is still returned.
        /// </summary>
        private string GetLogDirectory()
        {
            string retVal = null;
            try
            {
                retVal = Jalsanix.Core.HSLogHelper.LogFolderPath;
                if (!Directory.Exists(retVal))
                {
                    Directory.CreateDirectory(retVal);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (string.IsNullOrEmpty(retVal))
                {
                    retVal = Path.GetTempPath();
                }
            }

            return retVal;
        }

        private void AppendLog()
        {
            // Runs only when a debug log path was set, and copies that file's contents into the
            // app log.
            if (sshTunnel != null && !string.IsNullOrEmpty(sshTunnel.DebugLogFilePath))
            {
                string tempLog = System.IO.File.ReadAllText(sshTunnel.DebugLogFilePath) ?? "";

                Jalsanix.Core.HSLogHelper.LogInfo(String.Format("HSChilkatSSHTunnelHelper tunnel log is:\r\n{0}.", tempLog));
            }
        }

        private int RandomNumberBetween(int min, int max)
        {
            // Random.Next excludes max, so (1024, 65535) yields 1024 to 65534.
            return random.Next(min, max);
        }

        /// <summary>
        /// A stored fingerprint equal to the server's passes without asking. Otherwise the delegate
        /// may accept it, which stores nothing here, and if it does not, error code 1024 is
        /// returned. Example: stored "aa:bb" and server "aa:bb" pass at once, while a changed
        /// server key goes to the delegate.
        /// </summary>
        private bool CheckHostKey(string hostName, int port, out HSChilkatSSHTunnelHelperError error)
        {
            error = null;
            var fingerprintString = sshTunnel.HostKeyFingerprint;
            // UTF-8 bytes of the fingerprint string, used only in the error's UserInfo.
            var fingerprintBytes = UTF8Encoding.UTF8.GetBytes(fingerprintString);

            string storedFingerprint = null;

            if (HSChilkatSSHTunnelHelper.FingerprintDelegate != null)
            {
                storedFingerprint = HSChilkatSSHTunnelHelper.FingerprintDelegate.SSHTunnelKeyForHost(this, hostName, (uint)port);
            }

            // Check if the host key is the expected one.
            if (!string.IsNullOrEmpty(storedFingerprint) && !string.IsNullOrEmpty(fingerprintString))
            {
                // String.Equals compares ordinally and case-sensitively, so any change in the
                // fingerprint text fails the match.
                if (storedFingerprint.Equals(fingerprintString))
                {
                    Jalsanix.Core.HSLogHelper.LogInfo(String.Format("HSChilkatSSHTunnelHelper:CheckHostKey - keydata was found (user previously stored)"));
                    return true;
                }
            }

            // Ask the delegate if they want to accept this.
            if (Delegate != null && Delegate.RequestAcceptanceOfFingerprintString(this, fingerprintString))
            {
                // The host key data is not saved.  It may be accepted permanently
                // by saving it someplace, and then when a future key is obtained, check to see if it is the
                // same as what was previously saved.

                // It's ok..
                return true;
            }

            var errorUserInfo = new Dictionary<string, object>() {
                        { HSChilkatSSHTunnelHelperError.SSHTunnelHostDataKey, fingerprintBytes } ,
                        { HSChilkatSSHTunnelHelperError.SSHTunnelFingerprintKey, fingerprintString }
            };

            error = new HSChilkatSSHTunnelHelperError("SSH server host key / fingerprint could not be verified.", HSChilkatSSHTunnelHelperError.SSHTunnelUnknownFingerprintErrorCode, errorUserInfo);

            return false;
        }

        /// <summary>
        /// Key login is tried first when the server lists publickey and a key is set; password
        /// login follows when password is listed and a username is set. An empty method list
        /// returns false without trying anything. A failed key attempt sets authenticateError, but
        /// a later password success still returns true.
        /// </summary>
        private bool Authenticate(List<string> possibleAuthenticationMethods, out HSChilkatSSHTunnelHelperError authenticateError)
        {
            authenticateError = null;
            // Attempt private key first - if we have one
            if (possibleAuthenticationMethods.Contains("publickey"))
            {
                // Is there a private key?
                if (this.TunnelModel.SSHPrivateKey != null && this.TunnelModel.SSHPrivateKey.Length > 0)
                {
                    // Use the public key
                    if (this.AuthenticateViaPublicKey(ref authenticateError))
                        return true;
                }
            }

            // No password defined? Then we will have to skip
            if (possibleAuthenticationMethods.Contains("password") && !string.IsNullOrEmpty(this.TunnelModel.SSHUsername) && sshTunnel.AuthenticatePw(this.TunnelModel.SSHUsername, this.TunnelModel.SSHPassword))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the key in the same format order as ValidateSSHPrivateKey, then signs in with the
        /// username, the password and the key together, sending nulls as empty strings. The temp
        /// log made for each call is deleted in finally, and a failed delete is ignored.
        /// </summary>
        public bool AuthenticateViaPublicKey(ref HSChilkatSSHTunnelHelperError authenticateError)
        {
            var tempLogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), String.Format("ckosshkey-{0}.txt", System.Guid.NewGuid().ToString()));

            try
            {
                var privateKeyString = this.TunnelModel.SSHPrivateKey;

                global::Chilkat.SshKey sshKey = new global::Chilkat.SshKey();

                // Tell Chilkat to log
                sshKey.DebugLogFilePath = tempLogPath;

                sshKey.Password = this.TunnelModel.SSHPrivateKeyPassword;

                if (string.IsNullOrEmpty(privateKeyString))
                {
                    return false;
                }

                bool success = true;

                // First try to Putty
                if (!sshKey.FromPuttyPrivateKey(privateKeyString))
                {
                    // Try private
                    if (!sshKey.FromRfc4716PublicKey(privateKeyString) &&
                        !sshKey.FromOpenSshPrivateKey(privateKeyString) &&
                        !sshKey.FromOpenSshPublicKey(privateKeyString))
                    {
                        // Tell the caller this was a failure
                        success = false;

                        string tempLog = System.IO.File.ReadAllText(tempLogPath);

                        Jalsanix.Core.HSLogHelper.LogWarningFormat("HSChilkatSSHTunnelHelper:AuthenticateViaPublicKey - Error: failed to load private key (will not be able to use publickey auth. Log:\r\n{0}.", tempLog);
                    }
                }

                // Error?
                if (!success)
                {
                    // The message reports only the key's length, never its text.
                    authenticateError = new HSChilkatSSHTunnelHelperError(String.Format("HSChilkatSSHTunnelHelper:AuthenticateViaPublicKey - Failed to load private key (length: {0}).",
                        (privateKeyString ?? "").Length));
                    return false;
                }

                // Attempt
                success = sshTunnel.AuthenticatePwPk(this.TunnelModel.SSHUsername ?? string.Empty, this.TunnelModel.SSHPassword ?? string.Empty, sshKey);
                if (!success)
                {
                    authenticateError = new HSChilkatSSHTunnelHelperError(String.Format("HSChilkatSSHTunnelHelper:AuthenticateViaPublicKey - Failed to authenticate via private key."));
                    return false;
                }

                return true;
            }
            finally
            {
                if (System.IO.File.Exists(tempLogPath))
                {
                    try
                    {
                        System.IO.File.Delete(tempLogPath);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores fingerprints in SSHKeys.json in the SQLPro application-data folder as one map
    /// encrypted with the constant below. Every lookup reads and decrypts the whole file, and every
    /// add rewrites it.
    /// </summary>
    internal class SQLProSSHFingerprintHelper : HSChilkatSSHFingerprintDelegate
    {
        private const string SQLProSSKEncryptionKey = "SQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKeySQLProSSKEncryptionKey";

        static string SSHFingerprintsFilePath { get; set; }

        /// <summary>
        /// The path is set even when folder creation fails; only an exception before that leaves
        /// SSHFingerprintsFilePath null.
        /// </summary>
        static SQLProSSHFingerprintHelper()
        {
            try
            {
                var basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQLPro");

                // Now for the keys
                try
                {
                    if (!System.IO.Directory.Exists(basePath))
                        System.IO.Directory.CreateDirectory(basePath);
                }
                catch (Exception ex)
                {
                    Jalsanix.Core.HSLogHelper.LogWarning("SQLProSSHFingerprintHelper failed to initialize SSHFingerprintsFilePath.", ex);
                }

                SSHFingerprintsFilePath = System.IO.Path.Combine(basePath, "SSHKeys.json");
            }
            catch (Exception ex)
            {
                Jalsanix.Core.HSLogHelper.LogWarning("SQLProSSHFingerprintHelper failed to initialize SSHFingerprintsFilePath.", ex);
            }
        }

        /// <summary>
        /// Builds a new dictionary from disk on each access, empty when the file is missing, so
        /// edits to it persist only when written back.
        /// </summary>
        IDictionary<string, string> ExistingKeys
        {
            get
            {
                if (!System.IO.File.Exists(SSHFingerprintsFilePath))
                    return new Dictionary<string, string>();

                var jsonContents = System.IO.File.ReadAllText(SSHFingerprintsFilePath);
                jsonContents = Jalsanix.Core.Business.SecureJSON.StringFromSecureJSON(jsonContents, SQLProSSKEncryptionKey);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<IDictionary<string, string>>(jsonContents);
            }
        }

        public string SSHTunnelKeyForHost(HSChilkatSSHTunnelHelper tunnelHelper, string host, uint port)
        {
            var existingKeys = ExistingKeys;

            // Keys look like "myhost:22"; a missing key gives null, which CheckHostKey treats as
            // not stored.
            var key = String.Format("{0}:{1}", host, port.ToString());
            if(!existingKeys.ContainsKey(key))
            {
                return null;
            }

            return existingKeys[key];
        }

        /// <summary>
        /// Overwrites any fingerprint already held for the same host:port, then re-serialises,
        /// encrypts and rewrites the whole file.
        /// </summary>
        public void SSHTunnelAddKeyForHost(HSChilkatSSHTunnelHelper tunnelHelper, string fingerprintString, string host, uint port)
        {
            var existingKeys = ExistingKeys;
            var key = String.Format("{0}:{1}", host, port.ToString());

            existingKeys[key] = fingerprintString;

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(existingKeys);

            json = Jalsanix.Core.Business.SecureJSON.StringToSecureJSON(json, SQLProSSKEncryptionKey);

            System.IO.File.WriteAllText(SSHFingerprintsFilePath, json);
        }

        public void SSHTunnelClearAllFingerprints()
        {
            try
            {
                // Removes the whole store; File.Delete does not throw for a missing file, and
                // later lookups see an empty map.
                System.IO.File.Delete(SSHFingerprintsFilePath);
            }
            catch(Exception ex)
            {
                Jalsanix.Core.HSLogHelper.LogWarning("SQLProSSHFingerprintHelper failed to delete SSHFingerprintsFilePath.", ex);
            }
        }
    }
}

/*
 * Stands in for Chilkat.SshKey of the Chilkat .NET component (not served on NuGet): loads a key
 * from text in the format each call names. Private keys (PuTTY and OpenSSH/PEM) are read by
 * SSH.NET's PrivateKeyFile and can sign in; public keys (RFC 4716 and OpenSSH one-line) are
 * checked and held, but cannot sign in. Each failure is logged to LastErrorXml and, when
 * DebugLogFilePath is set, to that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Renci.SshNet;

namespace Chilkat
{
    public class SshKey
    {
        private readonly ComponentLog log = new ComponentLog();

        public string DebugLogFilePath
        {
            get { return this.log.DebugLogFilePath; }
            set { this.log.DebugLogFilePath = value; }
        }

        /// <summary>
        /// The passphrase of an encrypted private key.
        /// </summary>
        public string Password { get; set; }

        public string LastErrorXml
        {
            get { return this.log.Xml; }
        }

        /// <summary>
        /// Set when a private key was loaded; a loaded public key leaves it null.
        /// </summary>
        internal PrivateKeyFile PrivateKey { get; private set; }

        public bool FromPuttyPrivateKey(string keyStr)
        {
            this.log.Begin("FromPuttyPrivateKey");
            if (keyStr == null || !keyStr.TrimStart().StartsWith("PuTTY-User-Key-File-", StringComparison.Ordinal))
            {
                this.log.Error("The text is not a PuTTY private key.");
                return false;
            }

            return this.LoadPrivateKey(keyStr);
        }

        public bool FromOpenSshPrivateKey(string keyStr)
        {
            this.log.Begin("FromOpenSshPrivateKey");
            if (keyStr == null || !keyStr.Contains("-----BEGIN ") || !keyStr.Contains("PRIVATE KEY-----"))
            {
                this.log.Error("The text is not a PEM or OpenSSH private key.");
                return false;
            }

            return this.LoadPrivateKey(keyStr);
        }

        /// <summary>
        /// Reads "---- BEGIN SSH2 PUBLIC KEY ----", header lines ("Name: value", continued by a
        /// trailing backslash), the base64 key blob, then "---- END SSH2 PUBLIC KEY ----".
        /// </summary>
        public bool FromRfc4716PublicKey(string keyStr)
        {
            this.log.Begin("FromRfc4716PublicKey");
            var lines = (keyStr ?? string.Empty).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            int begin = lines.IndexOf("---- BEGIN SSH2 PUBLIC KEY ----");
            int end = lines.IndexOf("---- END SSH2 PUBLIC KEY ----");
            if (begin < 0 || end < begin)
            {
                this.log.Error("The text is not an RFC 4716 public key.");
                return false;
            }

            var body = new StringBuilder();
            bool continuedHeader = false;
            foreach (var line in lines.Skip(begin + 1).Take(end - begin - 1))
            {
                if (continuedHeader || line.Contains(':'))
                {
                    continuedHeader = line.EndsWith("\\", StringComparison.Ordinal);
                    continue;
                }
                body.Append(line);
            }

            return this.LoadPublicKey(body.ToString(), null);
        }

        /// <summary>
        /// Reads one line "type base64-blob [comment]", as in authorized_keys.
        /// </summary>
        public bool FromOpenSshPublicKey(string keyStr)
        {
            this.log.Begin("FromOpenSshPublicKey");
            var parts = (keyStr ?? string.Empty).Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts[0].Contains('\n'))
            {
                this.log.Error("The text is not an OpenSSH public key.");
                return false;
            }

            return this.LoadPublicKey(parts[1], parts[0]);
        }

        private bool LoadPrivateKey(string keyStr)
        {
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(keyStr)))
                {
                    this.PrivateKey = new PrivateKeyFile(stream, string.IsNullOrEmpty(this.Password) ? null : this.Password);
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex.Message);
                return false;
            }

            this.log.Info("Loaded a private key: " + this.PrivateKey.Key.ToString());
            return true;
        }

        /// <summary>
        /// The blob starts with the key type as an SSH string (big-endian length, then the name),
        /// which must match the type written before it, where there is one.
        /// </summary>
        private bool LoadPublicKey(string base64Blob, string statedType)
        {
            byte[] blob;
            try
            {
                blob = Convert.FromBase64String(base64Blob);
            }
            catch (FormatException)
            {
                this.log.Error("The public key is not valid base64.");
                return false;
            }

            string keyType = null;
            if (blob.Length >= 4)
            {
                int length = (blob[0] << 24) | (blob[1] << 16) | (blob[2] << 8) | blob[3];
                if (length > 0 && length <= blob.Length - 4)
                    keyType = Encoding.ASCII.GetString(blob, 4, length);
            }

            if (keyType == null || (statedType != null && statedType != keyType))
            {
                this.log.Error("The public key blob does not hold the key type it claims.");
                return false;
            }

            this.PrivateKey = null;
            this.log.Info("Loaded a public key: " + keyType);
            return true;
        }
    }
}

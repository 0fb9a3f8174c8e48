/*
 * Finds the TCP port of a named SQL Server instance by sending one UDP datagram to port 1434 on
 * its host and reading the instance list in the reply. PortForInstance checks a process-wide
 * cache, builds the request, hands it to SendUdp, which gathers every datagram that arrives until
 * a receive fails, and passes those bytes to GetPortFromMessage to pull out the port listed after
 * the matching instance name. A port of 0 means not found; only nonzero ports are cached, so a
 * failed lookup is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Jalsanix.Core;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLInstancePortResolver
    {
        #region Singleton
        private static readonly Lazy<MSSQLInstancePortResolver> lazy = new Lazy<MSSQLInstancePortResolver>(() => { return new MSSQLInstancePortResolver(); });

        /// <summary>
        /// Singleton
        /// </summary>
        public static MSSQLInstancePortResolver Instance { get { return lazy.Value; } }
        #endregion

        #region Variables
        /// <summary>
        /// Keyed with the default, case-sensitive comparer; every read and write takes a lock on
        /// the dictionary itself.
        /// </summary>
        private Dictionary<string, int> portCache = new Dictionary<string, int>();
        #endregion

        private MSSQLInstancePortResolver()
        {
        }

        public int PortForInstance(string instanceName, string hostName, bool allowCache = true)
        {
            // Example: host db01 and instance SQLEXPRESS give the key db01\SQLEXPRESS.
            string instanceKey = string.Format("{0}\\{1}",
                hostName,
                instanceName);
            
            int port = 0;
            lock (portCache)
            {
                if (portCache.ContainsKey(instanceKey))
                    port = portCache[instanceKey];
            }

            if (0 != port)
                return port;

            // From https://msdn.microsoft.com/en-us/library/cc219703.aspx
            // CLNT_BCAST_EX Request Message
            // https://msdn.microsoft.com/en-us/library/cc219745.aspx
            // SVR_RESP Response Message
            try
            {
                using (MemoryStream pingStream = new MemoryStream())
                {
                    // ping for broadcast
                    byte[] instanceNameBytes = Encoding.UTF8.GetBytes(instanceName);
                    // The request is this one header byte, the UTF-8 instance name and a
                    // terminating zero byte.
                    pingStream.WriteByte(0x04);
                    pingStream.Write(instanceNameBytes, 0, instanceNameBytes.Length);
                    pingStream.WriteByte(0x00);
                    byte[] pingMessage = pingStream.ToArray();
                
                    byte[] response = SendUdp(hostName, 1434, pingMessage);
                
                    port = GetPortFromMessage(instanceName, response);
                }
            }
            catch (Exception ex)
            {
                HSLogHelper.LogError("PortForInstance exception.", ex);
                port = 0;
            }

            if (0 != port)
            {
                lock (portCache)
                {
                    portCache[instanceKey] = port;
                }
            }

            return port;
        }

        private static byte[] SendUdp(string hostName, int port, byte[] data)
        {
            using (UdpClient udpClient = new UdpClient())
            {
                udpClient.Client.SendTimeout = 1000;
                udpClient.Client.ReceiveTimeout = 1000;

                udpClient.Send(data, data.Length, hostName, port);
                IPEndPoint remoteEndPoint = null;

                using (MemoryStream stream = new MemoryStream())
                {
                    // The loop ends only when Receive throws, normally once no datagram arrives
                    // within the one-second receive timeout, so a successful lookup waits out that
                    // timeout after the last datagram.
                    while (true)
                    {
                        try
                        {
                            byte[] received = udpClient.Receive(ref remoteEndPoint);
                            stream.Write(received, 0, received.Length);
                        }
                        catch (Exception) { break; }
                    }

                    return stream.ToArray();
                }
            }
        }

        private static int GetPortFromMessage(string instanceName, byte[] message)
        {
            if (message.Length <= 3) return 0;

            // tokenPingResponse
            if (message[0] != 0x05) return 0;

            byte lowLength = message[1];
            int hiLength = message[2];
            // Bytes 1 and 2 are a little-endian length of what follows: 0x10 then 0x01 give 16 +
            // 256 = 272, so the whole message must be 275 bytes long.
            int length = lowLength + (hiLength << 8);

            // Response does not match length
            if (message.Length - 3 != length) return 0;

            string responseString = Encoding.UTF8.GetString(message, 3, message.Length - 3);
            string[] tokens = responseString.Split(new char[] { ';' });

            bool foundInstanceName = false;
            // Stopping one short of the end keeps tokens[t + 1] in range. Example:
            // InstanceName;SQLEXPRESS;...;tcp;1433;; sets the flag at the name pair, skips the
            // name, then returns 1433; a tcp value that does not parse returns 0.
            for (int t = 0; t < tokens.Length - 1; t++)
            {
                // looking for "InstanceName" token already found. 
                // Next token is now Expect instanceName.
                if ((tokens[t].Equals("InstanceName", StringComparison.OrdinalIgnoreCase))
                    && tokens[t + 1].Equals(instanceName, StringComparison.OrdinalIgnoreCase))
                {
                    foundInstanceName = true;
                    t += 1;
                    continue;
                }

                // Expected next instance name was found
                // and this token is TCP. Next token is port number.
                if (foundInstanceName && tokens[t].Equals("tcp", StringComparison.OrdinalIgnoreCase))
                {
                    string portString = tokens[t + 1];

                    int port = 0;
                    int.TryParse(portString, out port);

                    return port;
                }
            }

            return 0;
        }
    }
}

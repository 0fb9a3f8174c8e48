/*
 * Checks that setting up an SSH tunnel fails inside the tunnel component's static initialization
 * with the message "Failed to unlock". The error therefore surfaces as a
 * TypeInitializationException, not through the error string.
 */
using System;
using SQLPro.Core.Chilkat;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class SSHTunnelTests
    {
        [Fact]
        public void ATunnelIsRefusedAtTheComponentLicenceCheck()
        {
            var connection = new TestConnection()
            {
                Host = "db.internal",
                Port = 5432,
                SSHTunnelModel = new HSSSHTunnelModel() { SSHHostName = "127.0.0.1", SSHPort = 22, SSHUsername = "u", SSHPassword = "p" }
            };
            string error = null;

            var refused = Assert.Throws<TypeInitializationException>(() => new TestClient(connection).InitializeSSH(null, ref error));

            Assert.Equal("Failed to unlock", refused.InnerException.Message);
        }
    }
}

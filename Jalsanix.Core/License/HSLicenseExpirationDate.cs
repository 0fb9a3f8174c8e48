/*
 * Pairs a Unix-seconds expiration timestamp with where it came from and a lifetime flag; a
 * timestamp of zero means no date is known, and the internal setters let the subscription helper
 * update an entry in place.
 */
namespace Jalsanix.Core.License
{
    public class HSLicenseExpirationDate
    {
        public HSLicenseExpirationDateType ExpirationDateType { get; internal set; }
        public uint ExpirationTimestamp { get; internal set; }

        public bool IsLifetime { get; set; }

        public HSLicenseExpirationDate(uint expirationTimestamp, HSLicenseExpirationDateType expirationDateType, bool isLifetime)
        {
            this.ExpirationDateType = expirationDateType;
            this.ExpirationTimestamp = expirationTimestamp;
            this.IsLifetime = isLifetime;
        }
    }
}

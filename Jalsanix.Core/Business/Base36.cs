/*
 * Base-36 numbers (digits 0-9 then letters A-Z, case-insensitive), as license keys carry their
 * expiration timestamp.
 */
using System;

namespace Jalsanix.Core.Business
{
    public static class Base36
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static long Decode(string value)
        {
            long result = 0;
            foreach (char c in value.Trim().ToUpperInvariant())
            {
                int digit = Digits.IndexOf(c);
                if (digit < 0)
                    throw new ArgumentException(string.Format("'{0}' is not a base-36 digit.", c), nameof(value));
                result = checked(result * 36 + digit);
            }
            return result;
        }
    }
}

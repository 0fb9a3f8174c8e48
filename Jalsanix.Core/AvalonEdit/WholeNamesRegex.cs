using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalsanix.Core.AvalonEdit
{
    // The pattern of the schema, column and keyword rules: any of the names as a whole word, longest
    // first; the names may hold characters that mean something in a pattern. No names match nothing.
    internal static class WholeNamesRegex
    {
        public static Regex For(IEnumerable<string> names)
        {
            string[] orderedNames = names.OrderByDescending(t => t.Length).ToArray();
            if (orderedNames.Length == 0)
                return new Regex("^$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

            string pattern = string.Format("(?<!\\w)({0})(?!\\w)", string.Join("|", orderedNames.Select(Regex.Escape)));
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
        }
    }
}

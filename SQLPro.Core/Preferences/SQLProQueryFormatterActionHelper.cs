/*
 * Converts between SQLProQueryFormatterAction values and the four display strings "Uppercase",
 * "Lowercase", "No action" and "Match database". FromString matches these strings regardless of
 * case and throws ArgumentException for any other text. ToString returns the canonical spelling
 * for each value, so ToString then FromString gives back the same value.
 */
using System;
using System.Text.RegularExpressions;
using Jalsanix.Core;
using Jalsanix.Core.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SQLPro.Core.Preferences
{
    public static class SQLProQueryFormatterActionHelper
    {
        public static SQLProQueryFormatterAction FromString(string inputString)
        {
            // Equals is called on inputString itself, so a null argument throws
            // NullReferenceException instead of ArgumentException. Comparison ignores case, so
            // "UPPERCASE" maps to the Uppercase action.
            if (inputString.Equals("Uppercase", StringComparison.OrdinalIgnoreCase))
            {
                return SQLProQueryFormatterAction.SQLProQueryFormatterActionUppercase;
            }
            else if (inputString.Equals("Lowercase", StringComparison.OrdinalIgnoreCase))
            {
                return SQLProQueryFormatterAction.SQLProQueryFormatterActionLowercase;
            }
            else if (inputString.Equals("No action", StringComparison.OrdinalIgnoreCase))
            {
                return SQLProQueryFormatterAction.SQLProQueryFormatterActionNoAction;
            }
            else if (inputString.Equals("Match database", StringComparison.OrdinalIgnoreCase))
            {
                return SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase;
            }

            throw new ArgumentException($"inputString has invalid value: {inputString}", nameof(inputString));
        }

        public static string ToString(SQLProQueryFormatterAction action)
        {
            switch (action)
            {
                case SQLProQueryFormatterAction.SQLProQueryFormatterActionLowercase:
                    return "Lowercase";
                case SQLProQueryFormatterAction.SQLProQueryFormatterActionUppercase:
                    return "Uppercase";
                case SQLProQueryFormatterAction.SQLProQueryFormatterActionNoAction:
                    return "No action";
                case SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase:
                    return "Match database";
                default:
                    // Any other enum value yields an empty string rather than throwing, and
                    // passing that result back to FromString throws ArgumentException.
                    return string.Empty;
            }
        }
    }
}

using System;
using System.Linq;
using System.Text.RegularExpressions;
using Jalsanix.Core;
using SQLPro.Core.Business;

namespace SQLPro.PostgresCore.Business
{
    public sealed class PostgresEscaper : SQLEscaper
    {
        // This regex finds the first run of characters that are neither
        // whitespace nor upper-case A-Z
        private static Regex requiresEscapeRegex;
        private static readonly Lazy<PostgresEscaper> lazy;
        public static PostgresEscaper Instance => lazy.Value;

        static PostgresEscaper()
        {
            lazy = new Lazy<PostgresEscaper>(() => new PostgresEscaper());
            requiresEscapeRegex = new Regex(@"[^\sA-Z]+", RegexOptions.Compiled);
        }

        public PostgresEscaper()
        {
        }

        protected override string ActualEscapeColumnValue(object objectToEscape, SQLEscaperObjectType objectType = SQLEscaperObjectType.Column)
        {
            if (objectToEscape is String)
            {
                var returnValue = objectToEscape as string;

                // Escape single quotes by doubling them
                returnValue = returnValue.Replace("'", "''");
                if (objectType == SQLEscaperObjectType.GenericVariable)
                {
                    return returnValue;
                }

                return $"'{returnValue}'";
            }
            if (objectToEscape is byte[])
            {
                var value = (byte[])objectToEscape;
                return string.Format("decode('{0}','hex')", BitConverter.ToString(value).Replace("-", string.Empty));
            }

            // If its not a string - just call to string
            return objectToEscape.ToString();
        }

        public override string EscapeTableName(string tableName)
        {
            // When the string is empty, always return the string - can not escape
            if (string.IsNullOrEmpty(tableName))
            {
                return string.Empty;
            }

            // Already been escaped
            else if ('"' == tableName.ToCharArray().FirstOrDefault())
            {
                return tableName;
            }

            // See if this is a table + schema.
            var split = tableName.Split(new char[] { '.' });
            if (split.Length == 2)
            {
                return string.Format("{0}.{1}", EscapeTableName(split[0]), EscapeTableName(split[1]));
            }

            // See if the value needs to be escaped
            if (requiresEscapeRegex.Match(tableName).Length != tableName.Length)
            {
                return string.Format("\"{0}\"", tableName);
            }

            // Names are return as is
            return tableName;
        }
    }
}

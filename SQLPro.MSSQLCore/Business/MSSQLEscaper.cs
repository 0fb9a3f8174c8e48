/*
 * Formats SQL Server identifiers and literal values through one lazily created shared Instance.
 * ActualEscapeColumnValue turns a value into a literal. EscapeTableName decides whether an
 * identifier needs square brackets, using a pattern built once in the static constructor.
 */
using SQLPro.Core.Business;
using System;
using System.Text.RegularExpressions;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLEscaper : SQLEscaper
    {
        /// <summary>
        /// Singleton
        /// </summary>
        public static MSSQLEscaper Instance { get { return lazy.Value; } }

        private static Regex requiresEscapeRegex;

        private static readonly Lazy<MSSQLEscaper> lazy = new Lazy<MSSQLEscaper>(() => { return new MSSQLEscaper(); });

        #region Constructor
        static MSSQLEscaper()
        {
            // Used as a whole-name test: a name needs brackets when the first run of letters,
            // digits and underscores does not cover all of it.
            requiresEscapeRegex = new Regex("[a-z_0-9]+", RegexOptions.IgnoreCase);
        }
        #endregion

        protected override string ActualEscapeColumnValue(object objectToEscape, SQLEscaperObjectType objectType = SQLEscaperObjectType.String)
        {
            // Strings get their quotes doubled and are wrapped in single quotes unless Number is
            // requested. Byte arrays become hex literals, so bytes 0A FF give 0x0AFF, and anything
            // else uses ToString.
            if (objectToEscape is string)
            {
                string objectAsString = objectToEscape as string;

                // Replace every 's with ''s
                objectAsString = objectAsString.Replace("'", "''");

                if (objectType == SQLEscaperObjectType.Number)
                    return objectAsString;
                else
                    return string.Format("'{0}'", objectAsString);
            }
            else if (objectToEscape is byte[])
            {
                byte[] bytes = (byte[])objectToEscape;

                return "0x" + System.BitConverter.ToString(bytes).Replace("-", string.Empty);
            }
            else
                return objectToEscape.ToString();
        }

        public override string EscapeTableName(string tableName)
        {
            if(string.IsNullOrEmpty(tableName))
            {
                return string.Empty;
            }

            // If it looks like its already been escaped
            if ((tableName.Length > 2) &&
                ('[' == tableName[0]) &&
                (']' == tableName[tableName.Length - 1]))
            {
                return tableName;
            }

            // A name with exactly one dot is escaped part by part, so "dbo.Shopping Carts" becomes
            // dbo.[Shopping Carts]. Names with more dots fall through to the whole-name test.
            string[] components = tableName.Split(new char[] { '.' });
            if (2 == components.Length)
            {
                return string.Format("{0}.{1}", EscapeTableName(components[0]), EscapeTableName(components[1]));
            }

            // Example: "Shopping Carts" matches only "Shopping", 8 of 14 characters, so it becomes
            // [Shopping Carts].
            if (requiresEscapeRegex.Match(tableName).Length != tableName.Length)
            {
                return string.Format("[{0}]", tableName);
            }

            // A name made only of allowed characters but starting with a digit, such as 1st, is
            // bracketed as well.
            if (0 < tableName.Length && char.IsNumber(tableName[0]))
            {
                return string.Format("[{0}]", tableName);
            }

            return tableName;
        }
    }
}

/*
 * Base of each engine's escaper: writes names and values into SQL the way the engine reads them.
 * The engine supplies how a name and a value are escaped; null is written as NULL, and a table
 * path is its escaped parts joined with dots, empty parts left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLPro.Core.Business
{
    public abstract class SQLEscaper
    {
        protected abstract string ActualEscapeColumnValue(object objectToEscape, SQLEscaperObjectType objectType = SQLEscaperObjectType.Unknown);

        public abstract string EscapeTableName(string tableName);

        public string EscapeColumnValue(object objectToEscape, SQLEscaperObjectType objectType = SQLEscaperObjectType.Unknown)
        {
            if (null == objectToEscape || objectToEscape is DBNull)
                return "NULL";

            return ActualEscapeColumnValue(objectToEscape, objectType);
        }

        public string EscapeTablePath(IEnumerable<string> tablePath)
        {
            return string.Join(".", tablePath.Where(part => !string.IsNullOrEmpty(part)).Select(part => EscapeTableName(part)));
        }

        public string EscapeTablePath(params string[] tablePath)
        {
            return EscapeTablePath((IEnumerable<string>)tablePath);
        }
    }
}

/*
 * Wraps an open Npgsql data reader as a forward-only result set. Column names and type names are
 * captured once when the object is built, Next advances the reader, and the typed getters read the
 * current row by column index or by name. When Next runs out of rows, or on dispose or
 * finalization, the reader is read to the end, closed and cleared, after which Next returns false.
 * The getters that take a name look up its index in the captured names and hand off to the
 * versions that take an index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Npgsql;
using SQLPro.Core.Business;

namespace SQLPro.PostgresCore.Business
{
    public sealed class PostgresClientResultSet : DatabaseResultSet, IDisposable
    {
        private NpgsqlDataReader reader;
        private IList<string> columnNames;
        private IList<string> columnTypes;

        public PostgresClientResultSet(NpgsqlDataReader dataReader)
        {
            reader = dataReader;
            columnNames = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            columnTypes = Enumerable.Range(0, reader.FieldCount).Select(index => reader.GetDataTypeName(index)).ToList();
            // ADO.NET reports -1 for queries and for statements that change no rows, so the value
            // is raised to 0.
            numberOfAffectedRows = Math.Max(0, reader.RecordsAffected);
        }

        ~PostgresClientResultSet()
        {
            ClearReader();
        }

        /// <summary>
        /// Reads any rows left so that the connection is free for the next command, ignoring errors
        /// while doing so, and then closes the reader. A second call does nothing because the field
        /// is nulled.
        /// </summary>
        private void ClearReader()
        {
            if (reader != null)
            {
                try
                {
                    while (reader.Read())
                    {
                    }
                }
                catch (Exception)
                {
                }

                if (!reader.IsClosed)
                {
                    reader.Close();
                }

                reader = null;
            }
        }

        protected sealed override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearReader();
            }
        }

        /// <summary>
        /// A reader error is returned through error and also ends iteration by returning false. The
        /// reader is not closed in that case.
        /// </summary>
        public sealed override bool Next(ref string error)
        {
            if (reader == null) return false;

            try
            {
                bool returnValue = reader.Read();
                if (!returnValue)
                {
                    ClearReader();
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public sealed override IEnumerable<string> ColumnNames => columnNames;

        public sealed override IEnumerable<string> ColumnTypes => columnTypes;

        public sealed override int numberOfAffectedRows { get; }

        public sealed override uint ColumnCount => (uint)columnNames.Count;

        public sealed override string StringForColumn(string columnName)
        {
            uint columnIndex = (uint)columnNames.IndexOf(columnName);
            return StringForColumnIndex(columnIndex);
        }

        public sealed override string StringForColumnIndex(uint columnIndex)
        {
            // SQL NULL is returned as null rather than as an empty string.
            if (reader.IsDBNull((int)columnIndex))
            {
                return null;
            }

            return reader.GetString((int)columnIndex);
        }

        public sealed override bool BoolForColumn(string columnName)
        {
            uint columnIndex = (uint)columnNames.IndexOf(columnName);
            return BoolForColumnIndex(columnIndex);
        }

        /// <summary>
        /// NULL gives false, and a column typed boolean is read directly. A text value counts as
        /// true only for yes, true, t or y in any case, so "f" or "no" gives false. Anything else
        /// is parsed as an integer, and any value other than 0 means true.
        /// </summary>
        public sealed override bool BoolForColumnIndex(uint columnIndex)
        {
            if (reader.IsDBNull((int)columnIndex))
            {
                return false;
            }


            if (reader.GetDataTypeName((int)columnIndex).Equals("boolean"))
            {
                try
                {
                    return reader.GetBoolean((int)columnIndex);
                }
                catch (Exception)
                {
                    // Unable to convert to boolean 
                }
            }

            var value = reader.GetValue((int)columnIndex);

            if (value is string)
            {
                var valueAsString = value as string;

                if ("yes".Equals(valueAsString, StringComparison.OrdinalIgnoreCase) ||
                    "true".Equals(valueAsString, StringComparison.OrdinalIgnoreCase) ||
                    "t".Equals(valueAsString, StringComparison.OrdinalIgnoreCase) ||
                    "y".Equals(valueAsString, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }

            return int.Parse(value.ToString()) != 0;
        }

        public sealed override decimal NumberForColumn(string columnName)
        {
            var columnIndex = columnNames.IndexOf(columnName);

            return NumberForColumnIndex((uint)columnIndex);
        }

        public sealed override decimal NumberForColumnIndex(uint columnIndex)
        {
            // SQL NULL reads as 0.
            if (reader.IsDBNull((int)columnIndex))
            {
                return 0;
            }

            var value = reader.GetValue((int)columnIndex);
            // Parsed with the invariant culture, so "12.5" reads the same under every system
            // locale.
            return decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        public sealed override object ObjectForColumn(string columnName)
        {
            var columnIndex = columnNames.IndexOf(columnName);
            return reader.GetValue(columnIndex);
        }

        public sealed override object ObjectForColumnIndex(uint columnIndex)
        {
            return reader.GetValue((int)columnIndex);
        }
    }
}

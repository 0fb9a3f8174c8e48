/*
 * Adapts a SnowflakeDbDataReader to SQLPro's DatabaseResultSet interface. Column names and type
 * names are captured once in the constructor, so ColumnNames, ColumnTypes and ColumnCount stay
 * available after the reader is released. Row values are read straight from the live reader. Next
 * closes and drops the reader as soon as rows run out or a read throws, and Dispose does the same
 * through ClearReader.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using SQLPro.Core.Business;
using Snowflake.Data.Client;

namespace SQLPro.SnowflakeCore.Business
{
    public sealed class SnowflakeClientResultSet : DatabaseResultSet, IDisposable
    {
        /// <summary>
        /// Owned by this object and set to null by ClearReader. Values may only be read after Next
        /// returned true and before it returns false.
        /// </summary>
        private SnowflakeDbDataReader reader;
        private IList<string> columnNames;
        private IList<string> columnTypes;

        public SnowflakeClientResultSet(SnowflakeDbDataReader dataReader)
        {
            this.reader = dataReader;

            this.columnNames = Enumerable.Range(0, reader.FieldCount)
                .Select(reader.GetName).ToList();

            this.columnTypes = Enumerable.Range(0, reader.FieldCount)
                .Select(index => reader.GetDataTypeName(index)).ToList();

            // ADO.NET readers report -1 when no affected-row count applies, as for a SELECT;
            // Math.Max turns that into 0.
            this.numberOfAffectedRows = Math.Max(0, reader.RecordsAffected);
        }

        /// <summary>
        /// A false result means either the end of the rows or a failure. Only a failure sets error,
        /// so callers tell the two apart by checking error.
        /// </summary>
        public override sealed bool Next(ref string error)
        {
            try
            {
                bool result = reader.Read();
                if (!result) ClearReader();
                return result;
            }
            catch(Exception exp)
            {
                error = exp.Message;
                ClearReader();
                return false;
            }
        }

        public override sealed IEnumerable<string> ColumnNames
        {
            get
            {
                return columnNames;
            }
        }

        public override sealed IEnumerable<string> ColumnTypes
        {
            get
            {
                return columnTypes;
            }
        }

        public override sealed int numberOfAffectedRows { get; }

        public override sealed uint ColumnCount
        {
            get
            {
                return (uint)columnNames.Count;
            }
        }

        public override sealed string StringForColumn(string columnName)
        {
            // Name lookup is an exact, case-sensitive search over the names captured at
            // construction.
            var ordinal = this.columnNames.IndexOf(columnName);
            if(-1 == ordinal) { throw new Exception("Column " + columnName + " not found in result set."); }
            return reader.GetString(ordinal);
        }

        public override sealed string StringForColumnIndex(uint columnIndex)
        {
            return reader.GetString((int)columnIndex);
        }

        public override sealed bool BoolForColumn(string columnName)
        {
            var ordinal = this.columnNames.IndexOf(columnName);
            if(-1 == ordinal) { throw new Exception("Column " + columnName + " not found in result set."); }
            return reader.GetBoolean(ordinal);
        }

        public override sealed bool BoolForColumnIndex(uint columnIndex)
        {
            return reader.GetBoolean((int)columnIndex);
        }

        public override sealed decimal NumberForColumn(string columnName)
        {
            var ordinal = this.columnNames.IndexOf(columnName);
            return NumberForColumnIndex((uint)ordinal);
        }

        public override sealed decimal NumberForColumnIndex(uint columnIndex)
        {
            // SQL NULL reads as 0. Other values go through ToString and decimal.Parse, so a value
            // of 42 of any numeric type becomes 42m.
            if (this.reader.IsDBNull((int)columnIndex))
            {
                return 0;
            }

            return decimal.Parse(reader.GetValue((int)columnIndex).ToString());
        }

        public override sealed object ObjectForColumn(string columnName)
        {
            var ordinal = this.columnNames.IndexOf(columnName);
            return reader.GetValue(ordinal);
        }

        /// <summary>
        /// Returns null both for SQL NULL and when the driver throws while reading the value, so
        /// the caller cannot tell the two apart.
        /// </summary>
        public override sealed object ObjectForColumnIndex(uint columnIndex)
        {
            if (this.reader.IsDBNull((int)columnIndex))
            {
                return null;
            }

            try
            {
                return this.reader.GetValue((int)columnIndex);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Closes the reader only if it is still open, then drops the reference, so later calls
        /// from Next or Dispose do nothing.
        /// </summary>
        private void ClearReader()
        {
            if(reader != null)
            {
                if(!reader.IsClosed)
                {
                    reader.Close();
                }

                reader = null;
            }
        }

        protected override sealed void Dispose(bool disposing)
        {
            if(disposing)
            {
                ClearReader();
            }
        }
    }
}

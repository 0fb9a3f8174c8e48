/*
 * Adapts one SqlDataReader to the DatabaseResultSet interface that MSSQLClient returns. Column
 * names, types and the affected-row count are captured in the constructor, so they remain
 * available after the reader is released. Next advances the reader and releases it once rows run
 * out; Dispose releases it if Next has not. The typed getters read the current row by index, and
 * the name-based getters first look up the index in the captured names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Data.SqlClient;
using SQLPro.Core.Business;
using Jalsanix.Core;

namespace SQLPro.MSSQLCore.Business
{
    public sealed class MSSQLClientResultSet : DatabaseResultSet, IDisposable
	{
        private IList<string> columnNames;
        private IList<string> columnTypes;
		private SqlDataReader reader;

		public MSSQLClientResultSet(SqlDataReader dataReader)
		{
			reader = dataReader;
            // ColumnNames, ColumnTypes and ColumnCount read these lists, so they still work after
            // Next has set the reader to null.
            columnNames = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            columnTypes = Enumerable.Range(0, reader.FieldCount).Select(index => { return reader.GetDataTypeName(index); }).ToList();
            // RecordsAffected is -1 for a SELECT, so it is clamped to 0.
            numberOfAffectedRows = Math.Max(0, reader.RecordsAffected);
        }

        /// <summary>
        /// Returns false both at the end of the rows and on a read error, so callers tell the two
        /// apart by the error text. Once the end is reached the reader is null, so any later call
        /// is caught and also returns false with the exception's message.
        /// </summary>
        public sealed override bool Next(ref string error)
        {
			try
			{
                bool advancedSuccessfully = reader.Read();

                // We want to close the underlying reader if it goes out of stream
                if(!advancedSuccessfully)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }

                return advancedSuccessfully;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
        }

        public sealed override IEnumerable<string> ColumnNames
        {
            get
            {
                return columnNames;
            }
        }

		public sealed override IEnumerable<string> ColumnTypes
		{
			get
			{
                return columnTypes;
			}
		}

		public sealed override int numberOfAffectedRows { get; }

		public sealed override uint ColumnCount
        {
            get
            {
                return (uint) columnNames.Count;
            }
        }

        public sealed override string StringForColumn(string columnName)
        {
            // Names are matched exactly and case-sensitively against the names captured in the
            // constructor.
            int index = columnNames.IndexOf(columnName);
            return StringForColumnIndex((uint) index);
        }

        public sealed override string StringForColumnIndex(uint columnIndex)
        {
            // NULL reads as an empty string, so it cannot be told apart from an empty value. A
            // non-string column throws from GetString.
            if (reader.IsDBNull((int)columnIndex))
            {
                return String.Empty;
            }
            return reader.GetString((int)columnIndex);
        }

        public sealed override bool BoolForColumn(string columnName)
        {
            int index = columnNames.IndexOf(columnName);
            return BoolForColumnIndex((uint)index);
        }

        public sealed override bool BoolForColumnIndex(uint columnIndex)
        {
            // NULL reads as false.
            if (reader.IsDBNull((int)columnIndex))
            {
                return false;
            }
            return reader.GetBoolean((int)columnIndex);
        }
		
        public sealed override decimal NumberForColumn(string columnName)
        {
            int index = columnNames.IndexOf(columnName);
            return NumberForColumnIndex((uint)index);
        }

        public sealed override decimal NumberForColumnIndex(uint columnIndex)
        {
            if (reader.IsDBNull((int)columnIndex))
            {
                return 0;
            }
            // Any column type goes through its string form: an int 42 or a double 1.5 parse to 42
            // and 1.5. NULL reads as 0.
            return decimal.Parse(reader.GetValue((int) columnIndex).ToString());
        }

        public sealed override object ObjectForColumn(string columnName)
        {
            int index = columnNames.IndexOf(columnName);
            // Unlike ObjectForColumnIndex, this returns DBNull for NULL and has no raw-byte
            // fallback.
            return reader.GetValue(index);
        }

		public sealed override object ObjectForColumnIndex(uint columnIndex)
		{
			if (reader.IsDBNull((int)columnIndex)) return null;

			// GetValue can fail for some column types (for example a SqlHierarchyId
			// returned for a varbinary column that is not allowed on this CLR version).
			// In that case we fall back to reading the raw bytes.
			try
			{
				return reader.GetValue((int)columnIndex);
			}
			catch (Exception)
			{
				try
                {
                    using (Stream stream = reader.GetStream((int)columnIndex))
					{
						// Hex-encodes the raw bytes after a 0x prefix, two lower-case digits per
						// byte: bytes 1 and 255 give 0x01ff.
						StringBuilder stringBuilder = new StringBuilder("0x");

						int readLength;
						byte[] buffer = new byte[1024];

						while ((readLength = stream.Read(buffer, 0, buffer.Length)) > 0)
						{
							for (int i = 0; i < readLength; i++)
							{
								stringBuilder.AppendFormat("{0:x2}", buffer[i]);
							}
						}

						return stringBuilder.ToString();
					}
				}
				catch (Exception e)
				{
					// The error text becomes the cell value instead of an exception, so the rest
					// of the row can still be read.
					return String.Format("ObjectForColumnIndex failed with error: {0}.", e.Message);
				}
			}
		}

		/// <summary>
		/// Acts only on a reader that Next has not already released, so disposing after reading
		/// every row does nothing.
		/// </summary>
		protected sealed override void Dispose(bool disposing)
		{
            if (disposing)
            {
                if(null != reader && !reader.IsClosed)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
            }
        }
    }
}

/*
 * Holds the settings for one Snowflake connection and builds the objects that work with it:
 * client, query loader, escaper, autocomplete, database tree and row-editing helper. A static
 * constructor loads the embedded Snowflake highlighting definition once per process and registers
 * it with the editor, filling the shared keyword list. Clone and CopyFrom carry the Snowflake-only
 * Role and Warehouse along with the base settings. CreateEditRowHelper hands a clone to
 * SnowflakeEditRowHelper, which loads a table's columns through the connection pool and builds an
 * UPDATE statement from the edited values.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Jalsanix.Core.Extensions;
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.Business;
using SQLPro.SnowflakeCore.DatabaseTree;
using SQLPro.Core.Chilkat;
using Jalsanix.Core;
using SQLPro.Core.Business.EditResults;
using SQLPro.Core.Highlighting.Tokenizer;
using System.Xml.Linq;

namespace SQLPro.SnowflakeCore.Business
{
    public class SnowflakeDatabaseConnectionDetails : SQLProDBC
    {
        private static IList<string> IntellisenseData = new List<string>();

        /// <summary>
        /// If the resource is missing, the exception thrown here surfaces as a
        /// TypeInitializationException on the first use of this type.
        /// </summary>
        static SnowflakeDatabaseConnectionDetails()
        {
            using (var stream = typeof(SnowflakeDatabaseConnectionDetails).Assembly.GetManifestResourceStream("SQLPro.SnowflakeCore.Assets.AvalonEditSnowflake.xshd"))
            {
                if (stream == null)
                    throw new InvalidOperationException("Could not find embedded resource");
                var xDoc = XDocument.Load(stream);
                QueryTextEditor.RegisterHighlighter(xDoc, "Snowflake", ref IntellisenseData);
            }
        }

        public override SQLEscaper Escaper
        {
            get
            {
                return SnowflakeEscaper.Instance;
            }
        }

        /// <summary>
        /// Set only within this assembly, by SnowflakeClient.Connect when it is empty and by Clone.
        /// </summary>
        public string SnowflakeServerVersion
        {
            get;
            internal set;
        }

        public override string DatabaseTypeDisplayName { get => "Snowflake"; }

        public string Role { get; set; }

        public string Warehouse { get; set; }

        public override sealed string ImagePath128x128 => @"pack://application:,,,/SQLPro.SnowflakeCore;component/Assets/Images/Snowflake_128x128.png";

        public override sealed string HighlighterName => "Snowflake";

        public override sealed SQLProDatabaseClient CreateNewClient()
        {
            return new SnowflakeClient(this);
        }

        /// <summary>
        /// A new query loader is built on each read.
        /// </summary>
        public override sealed HSSystemDatabaseQueryHelper QueryLoader
        {
            get
            {
                return new SnowflakeSystemDatabaseQueries(this);
            }
        }

        protected override SQLProAutocompleteHelper CreateAutocompleteHelper()
        {
            return new SnowflakeAutocompleteHelper(this);
        }

        public override sealed uint DefaultPort => 443;

        public override sealed SQLPro.Core.UI.SQLProEditConnectionWindow CreateConnectionWindow()
        {
            return new UI.SnowflakeConnectionWindowController(this);
        }

        /// <summary>
        /// Hash marks start comments, while nested block comments and MSSQL-style variables are
        /// off. The query splitter and the delimiter pass in SnowflakeClient both use these
        /// options.
        /// </summary>
        public override sealed SQLPro.Core.Highlighting.Tokenizer.SQLMetaDataTokenizerOptions CreatePreParserOptions()
        {
            return new SQLMetaDataTokenizerOptions()
            {
                HashMarksAreComments = true,
                AllowNestedMultilineComments = false,
                IncludeMSSQLVariables = false
            };
        }

        public override sealed HSQuerySplitter CreateQuerySplitter(HSQuerySplitter.QueryDetailsCompletionBlock completionBlock)
        {
	        return new HSQuerySplitter(CreatePreParserOptions(), completionBlock);
        }

        /// <summary>
        /// Role and Warehouse are copied only when the source is also a Snowflake details object;
        /// other types supply just the base fields.
        /// </summary>
        public override void CopyFrom(SQLProDBC dbc)
        {
            base.CopyFrom(dbc);
            if(dbc is SnowflakeDatabaseConnectionDetails)
            {
                var sdbc = (SnowflakeDatabaseConnectionDetails)dbc;
                this.Role = sdbc.Role;
                this.Warehouse = sdbc.Warehouse;
            }
        }
        /// <summary>
        /// The SSH tunnel model is cloned rather than shared. The server version is copied too, so
        /// the clone's Connect skips the version query.
        /// </summary>
        public override SQLProDBC Clone()
        {
            var clone = new SnowflakeDatabaseConnectionDetails();
            clone.CopyFrom(this);
            if(base.SSHTunnelModel != null)
            {
                clone.SSHTunnelModel = base.SSHTunnelModel.Clone();
            }

            clone.SnowflakeServerVersion = this.SnowflakeServerVersion;
            clone.Warehouse = this.Warehouse;
            clone.Role = this.Role;
            return clone;
        }

        public override SQLProDatabaseTreeEntry CreateRootDatabaseTreeNode()
        {
            return new SnowflakeDatabaseTreeEntryServer(this);
        }

        public override ISQLProResultSetQueryDetailsHelper ResultSetQueryDetailsHelper
        {
            get
            {
                return new SnowflakeResultSetQueryDetailsHelper();
            }
        }

        public override sealed HSEditRowHelper CreateEditRowHelper()
        {
            // The helper gets its own clone, so later changes to this object's fields do not reach
            // it.
            return new SnowflakeEditRowHelper(Clone() as SnowflakeDatabaseConnectionDetails);
        }
    }
    
    class SnowflakeEditRowHelper : HSEditRowHelper
	{
		SnowflakeDatabaseConnectionDetails dbc;

		public SnowflakeEditRowHelper(SnowflakeDatabaseConnectionDetails dbc) : base(false)
		{
			this.dbc = dbc;
		}

		/// <summary>
		/// Leaves an empty column list when there is no table path. Otherwise it runs
		/// ColumnsForTable on a pooled client for dbc, with the escaped path substituted. Rows are
		/// read by position (0 is the name, 1 the type, 7 the default), and the primary-key flag is
		/// read by name.
		/// </summary>
		public override void LoadTableColumns(List<string> columnNamesWeCareAbout, ref string error)
		{
			if(null == this.TablePath || 0 == this.TablePath.Count)
			{
				// Just return if we don't have a table path.
				// Probably a select * FROM (		Or Select * from table LIMIT (
				this.TableColumns = new List<HSEditRowColumn>();
				return;
			}


			var tableColumns = new List<HSEditRowColumn>();

			SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>

			{
				string sql = client.DatabaseConnectionDetails.QueryLoader.QueryByTitle("ColumnsForTable");

				var escapedTablePath = SnowflakeEscaper.Instance.EscapeTablePath(this.TablePath);
				sql = sql.Replace("{ESCAPED_TABLE_PATH}", escapedTablePath);


                var resultSet = client.ExecuteQuery(sql, ref errorMessage);

				while (resultSet.Next(ref errorMessage))
				{
					string columnName = resultSet.StringForColumnIndex(0);

					// A non-empty filter list keeps only names it contains, compared without
					// regard to case; a null or empty list keeps every column.
					if (null != columnNamesWeCareAbout && 0 != columnNamesWeCareAbout.Count)
					{
						if (-1 == columnNamesWeCareAbout.IndexOfCaseInsensitiveString(columnName))
						{
							continue;
						}
					}

					// Now, have we already added this column name?
					if (tableColumns.Count(c => c.ColumnName.Equals(columnName)) == 0)
					{
						// Reached only for a name not yet added, compared case-sensitively, so the
						// first row for a name wins.
						HSEditRowColumn newCol = new HSEditRowColumn();
						tableColumns.Add(newCol);

						newCol.ColumnName = columnName;

						// BoolForColumn throws when the result has no column named exactly
						// 'primary key'.
						bool primaryKey = resultSet.BoolForColumn("primary key");

						// all the stuff in here, set all the parameters
						newCol.ColumnName = columnName;
						newCol.ColumnType = resultSet.StringForColumnIndex(1);
						newCol.ColumnDefaultValue = resultSet.StringForColumnIndex(7);
						newCol.IsPrimaryKey = primaryKey;

						// Current and initial values start equal, so a column counts as edited
						// only once HasBeenModified is set later.
						if (null != this.InitialColumnValues &&
							this.InitialColumnValues.Keys.Contains(columnName))
						{
							// Set our initial values
							newCol.InitialColumnValue = this.InitialColumnValues[columnName];
							newCol.ColumnCurrentValue = this.InitialColumnValues[columnName];
						}

						// Now, we have not modified at this point
						newCol.HasBeenModified = false;
					}
				}

			}, dbc, ref error, true, false);

			this.TableColumns = tableColumns;
		}

		#region GenerateUpdate

		/// <summary>
		/// Primary-key columns form the WHERE clause; with no key, every column does, matching the
		/// row on all its loaded values. Only modified columns go into SET. For example, a key
		/// column id loaded as 5 with name edited gives SET name = new value WHERE id = 5, with
		/// names and values escaped.
		/// </summary>
		public override string GenerateUpdate()
		{
			var setStatements = new List<string>();
			var whereStatements = new List<string>();

			// FIRST: Determine if we have any primary keys.
			// If we have no primary keys, we'll let them update
			// by all columns
			bool hasPrimaryKey = false;
			foreach (var rowColumn in this.TableColumns)
			{
				if (rowColumn.IsPrimaryKey)
				{
					hasPrimaryKey = true;
					break;
				}
			}

			// If we don't' have a primary key, then we'll where on every column
			// Get our where clause...
			foreach (var rowColumn in this.TableColumns)
			{
				// WHERE uses the initial value so the row is matched as it was loaded, not as
				// edited.
				object objectValueInitial = rowColumn.InitialColumnValue;
				if (rowColumn.IsPrimaryKey || false == hasPrimaryKey)
				{
					var whereClause = ClauseForValueRowColumn(objectValueInitial, rowColumn, true);
					whereStatements.Add(whereClause);
				}


				// OK...Now if this column has been modified, add a set
				// statement for it
				if (rowColumn.HasBeenModified)
				{
					object objectValueFinal = rowColumn.ColumnCurrentValue;

					string setClause = ClauseForValueRowColumn(objectValueFinal, rowColumn, false);
					setStatements.Add(setClause);
				}

			}

			// Begin Generation
			return string.Format("UPDATE\r\n\t{0}\r\nSET\r\n\t{1}\r\nWHERE\r\n\t{2};",
				SnowflakeEscaper.Instance.EscapeTablePath(this.TablePath),
				string.Join(",\r\n\t", setStatements.ToArray()),
				string.Join(" AND ", whereStatements.ToArray()));
		}

		/// <summary>
		/// Null becomes IS NULL in WHERE and = NULL in SET. Otherwise a column type containing
		/// 'int' or 'serial' in any case, such as INTEGER or BIGINT, is escaped as a number, and
		/// every other type, including NUMBER and FLOAT, as a string.
		/// </summary>
		private string ClauseForValueRowColumn(object objectValue, HSEditRowColumn rowColumn, bool isWhere)
		{
			var escapedColumnName = SnowflakeEscaper.Instance.EscapeTableName(rowColumn.ColumnName);

			string clause = null;

			if (null == objectValue)
			{
				if (isWhere)
				{
					clause = string.Format("{0} IS NULL", escapedColumnName);
				}
				else
				{
					clause = string.Format("{0} = NULL", escapedColumnName);
				}
			}
			else
			{
				SQLEscaperObjectType type = SQLEscaperObjectType.SQLEscaperTypeString;
				if (false == string.IsNullOrEmpty(rowColumn.ColumnType))
				{
					if (-1 != rowColumn.ColumnType.IndexOf("int", StringComparison.OrdinalIgnoreCase) ||
						-1 != rowColumn.ColumnType.IndexOf("serial", StringComparison.OrdinalIgnoreCase))
					{
						type = SQLEscaperObjectType.SQLEscaperTypeNumber;
					}
				}

				clause = string.Format("{0} = {1}", escapedColumnName, SnowflakeEscaper.Instance.EscapeColumnValue(objectValue, type));
			}

			return clause;
		}

		#endregion
	}

}

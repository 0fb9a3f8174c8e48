namespace SQLPro.Core.Business.EditResults
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalsanix.Core;
    using Jalsanix.Core.MacOSCompatibility;
    using Jalsanix.Core.Models;
    using SQLPro.Core.QueryLoader;
    using SQLPro.Core.Business;
    using SQLPro.Core.Helpers;

    /// <summary>
    /// HSResultSet Update Value Helper. 
    /// Helps with CRUD operations on result sets. Ultimately determines the queries that need to be run to generate 
    /// the updates / inserts / deletes.
    /// </summary>
    class HSResultSetUpdateValueHelper
    {
		// The result set
		private HSDatabaseResultSet resultSet;

		// Modified cells
		private List<HSResultSetUpdateValueEntry> modifiedCells;

		// This is the path to this table, from the instatiating caller
		private List<string> tablePath;

		// The rows which have been modified
		// The set of modified rows is the set of all rows with at least one modified cell
		// This distinction matters because a column change could be reset
		private NSIndexSet modifiedRows;

		// HSEditRowHelper 
		private HSEditRowHelper editRowHelper;

		// The set of rows indexes which have been inserted
		private NSIndexSet insertIndexRows;

		/**************** Public Properties And Functions *****************/

		// We must have a dbc to do anything substantial so define as property
		public SQLProDBC dbc { get; private set; }

		// Intializer
		public HSResultSetUpdateValueHelper(HSDatabaseResultSet resultSet, SQLProDBC dbc, List<string> tablePath)
		{
			this.resultSet = resultSet;
			this.dbc = dbc;
			this.tablePath = tablePath;
			modifiedCells = new List<HSResultSetUpdateValueEntry>();
			modifiedRows = new NSIndexSet();
			insertIndexRows = new NSIndexSet();
		}

		// Clear all values
		public void Clear()
		{
			modifiedCells.Clear();
			modifiedRows.Clear();
			insertIndexRows.Clear();
		}

		// Remove the rows associated with the given indexes
		// NOTE: Rows must be in the same order as the row indexes inside the result set
		public void RemoveRows(List<uint> rowIndexesToRemove)
		{
			NSIndexSet rowsToRemoveIndexSet = new NSIndexSet(rowIndexesToRemove);

			// If we werent passed anything to do just bail
			if(rowsToRemoveIndexSet.Count == 0)
			{
				return;
			}

			// We need to construct a large filter for rows that have the given indexes
			List<HSResultSetUpdateValueEntry> entriesToRemove = new List<HSResultSetUpdateValueEntry>();

			// For each row to remove, find the updates which need to be removed
			// Also, get a count of the indexes which bleed threw
			for (int i = 0; i < modifiedCells.Count; i++)
			{
				HSResultSetUpdateValueEntry cell = modifiedCells[i];

				// Marked for removal
				if (rowsToRemoveIndexSet.Contains(cell.Row))
				{
					entriesToRemove.Add(cell);
				}
				// If its greater than the first row we are removing, then alter it 
				// down by how many removed rows come before it (because its sliding up in row number)
				if (cell.Row > rowsToRemoveIndexSet.First())
				{
					cell.Row -= (uint)rowsToRemoveIndexSet.Count(removedRow => removedRow < cell.Row);
				}
			}

			// Drop the updates which belonged to the removed rows
			modifiedCells.RemoveAll(entry => entriesToRemove.Contains(entry));

			// Now shift all inserted row indexes
			insertIndexRows = UpdateIndexSet(insertIndexRows, rowsToRemoveIndexSet);

			// Now shift all updated row indexes
			modifiedRows = UpdateIndexSet(modifiedRows, rowsToRemoveIndexSet);
		}

		public NSIndexSet UpdateIndexSet(NSIndexSet indexSet, NSIndexSet rowsToRemoveIndexSet)
		{
			List<uint> remainingIndexes = indexSet.Select(a => a)
				.OrderBy(a => a).ToList();

			// Remove any indexes that we plan to remove 
			// (they are about to be removed, so we dont need to update indices for them)
			remainingIndexes.RemoveAll(a => rowsToRemoveIndexSet.Contains(a));

			// Finally actually construct the dang index set
			NSIndexSet toReturn = new NSIndexSet();

			foreach (uint index in remainingIndexes)
			{
				// If its less than the first one being updated then just skip it
				if (index < rowsToRemoveIndexSet.First())
				{
					toReturn.Add(index);
					continue;
				}

				// We need to alter it down by the number of rows that are less than
				// us. 
				uint removedRowsBefore = 0;

				foreach (uint removedIndex in rowsToRemoveIndexSet)
				{
					if (index > removedIndex)
					{
						removedRowsBefore += 1;
					}
				}

				toReturn.Add(index - removedRowsBefore);
			}

			return toReturn;
		}

		// Given the row number return the resultSetRow
		// This is used to update row values, not the index of the rows
		public HSDatabaseResultSetRow FindRowWithIndex(uint index)
		{
			int rowIndex = resultSet.Rows.FindIndex(r => r.ResultSetRowIndex == index);

			if (-1 == rowIndex)
			{
				return null;
			}

			return resultSet.Rows[rowIndex];
		}

		// Add a inserted row
		private void AddInsertRowIndex(uint insertRowIndex)
		{
			// Marked as inserted
			insertIndexRows.Add(insertRowIndex);
			insertIndexRows.Sort();
		}

		// Get a list of rows that need to be inserted
		private List<uint> insertRowsIndexSet()
		{
			return insertIndexRows;
		}

		// Set the given cell value
		public void SetCellValue(object newCellValue, object origionalCellValue, uint column, uint row)
		{
			// Is this a row we have inserted?
			if (insertIndexRows.Contains(row))
			{
				HSLogHelper.LogInfo("This is a new (or duplicate) row");

				// This is a new row. We need to fill the row with empty values
				// so that the value can be set correctly
				HSDatabaseResultSetRow rowToUpdate = FindRowWithIndex(row);

				if (null == rowToUpdate)
				{
					HSLogHelper.LogWarning("setCellValue: could not find resultSetToUpdate");
					return;
				}

				// Set the value of the cell to null
				while (rowToUpdate.Values.Count <= column)
				{
					rowToUpdate.Add(null);
				}

				rowToUpdate.Values[(int)column] = newCellValue;
				return;
			}
			else
			{
				// First, find to see if we have a cell already modified
				HSResultSetUpdateValueEntry possibleCellChange = new HSResultSetUpdateValueEntry(column, row, newCellValue,
					origionalCellValue);

				int index = modifiedCells.BinarySearch(
					0, modifiedCells.Count,
					possibleCellChange,
					new HSResultSetUpdateValueEntryComparer());

				bool replacedExistingCell = false;

				// If found, lets check it really
				if (index >= 0 && index < modifiedCells.Count)
				{
					HSResultSetUpdateValueEntry existingCell = modifiedCells[index];
					if (existingCell.Row == possibleCellChange.Row && existingCell.Column == possibleCellChange.Column)
					{
						replacedExistingCell = true;

						// This never changes - It always know what the true origional value is
						possibleCellChange.OrigionalValue = existingCell.OrigionalValue;
						modifiedCells[index] = possibleCellChange;
					}
				}

				if (false == replacedExistingCell)
				{
					// The binary search returns the complement of the insertion point
					// when the cell was not found
					index = ~index;

					// Okay the cell wasnt found, lets go ahead and add it in
					modifiedCells.Insert(index, possibleCellChange);
				}
			}

			// Mark row as modified
			modifiedRows.Add(row);
		}

		// Return the list of entries
		public List<HSResultSetUpdateValueEntry> Entries
		{
			get
			{
				return modifiedCells;
			}
		}

		// Is the given row modified?
		public bool IsRowModified(uint row)
		{
			return modifiedRows.Contains(row);
		}

		// Is the given cell modified?
		public bool IsCellModified(uint column, uint row)
		{
			object updatedValue = null, origionalValue = null;

			return IsCellModified(column, row,
				ref updatedValue, ref origionalValue);
		}

		// Is the given cell modified and fetch the updated value
		public bool IsCellModified(uint column, uint row, ref object updatedValue,
			ref object origionalValue)
		{
			// Not modified
			if (false == modifiedRows.Contains(row))
			{
				return false;
			}

			// Find it
			int index = modifiedCells.FindIndex(cell => cell.Row == row && cell.Column == column);

			// Not modified at the cell level (modified at the row level)
			if (-1 == index)
			{
				return false;
			}

			HSResultSetUpdateValueEntry entry = modifiedCells[index];
			updatedValue = entry.UpdatedValue;
			origionalValue = entry.OrigionalValue;

			return true;
		}

		// Return the number of updates that have been made
		public uint NumberOfUpdates
		{
			get
			{
				return (uint)modifiedCells.Count;
			}
		}

		// Return the number of inserts that have been made
		public uint NumberOfInserts
		{
			get
			{
				return (uint)insertIndexRows.Count;
			}
		}

		// Create a query loader
		public HSQueryLoader CreateQueryLoader()
		{
			return SQLProQueryLoader.QueryLoaderWithBlock(LoadQuery);
		}

		// Generate our update statement
		// This takes all modifications on the database and generates
		// an update statement
		public string GenerateUpdateStatement(ref string error)
		{
			// The entries to return
			List<string> updatedEntries = new List<string>();

			// List of generated entries which have already been processed
			List<HSResultSetUpdateValueEntry> entriesProcessed = new List<HSResultSetUpdateValueEntry>();

			while (true)
			{
				List<HSResultSetUpdateValueEntry> batchOfEntries = new List<HSResultSetUpdateValueEntry>();

				// For the first entry we un-processed, lets load that row, and get a batch from there
				foreach (HSResultSetUpdateValueEntry entry in modifiedCells)
				{
					// Has this entry been processed?
					if (entriesProcessed.Contains(entry))
					{
						continue;
					}

					if (0 == batchOfEntries.Count || batchOfEntries.First().Row == entry.Row)
					{
						batchOfEntries.Add(entry);
					}
				}

				// Track those entries as processed
				entriesProcessed.AddRange(batchOfEntries);

				// Did we have any remaining to return
				if (0 == batchOfEntries.Count)
				{
					// Nothing to do. We are done
					break;
				}

				// Initialize
				if (false == InitializeEditRowHelperForUpdateEntries(batchOfEntries, ref error) || false == string.IsNullOrEmpty(error))
				{
					return null;
				}
				string updateQuery = editRowHelper.GenerateUpdate();

				updatedEntries.Add(updateQuery);
			}

			return string.Join("\r\n\r\n", updatedEntries);
		}


		/**************** Private Functions *****************/

		// Initialize our edit row helper
		// Used for both update and inserts
		private bool InitializeEditRowHelper(ref string error)
		{
			if (null == editRowHelper)
			{
				// First, lets actually run our initial query
				editRowHelper = dbc.CreateEditRowHelper();
				editRowHelper.IsInsert = false;
				editRowHelper.TablePath = tablePath;

				editRowHelper.LoadTableColumns(resultSet.ColumnNames, ref error);

				if (!string.IsNullOrEmpty(error))
				{
					HSLogHelper.LogInfoFormat("Failed to load columns with error: {0}", error);
					editRowHelper = null;
					return false;
				}
			}

			return true;
		}

		// Initialize our edit row helper
		// Used for both update and inserts
		private bool InitializeEditRowHelperForUpdateEntries(List<HSResultSetUpdateValueEntry> updatedEntries,
			ref string error)
		{
			if (0 == updatedEntries.Count)
			{
				return false;
			}

			HSDatabaseResultSetRow updatedRow = resultSet.Rows[(int)updatedEntries.FirstOrDefault().Row];

			HSLogHelper.LogInfoFormat("HSResultSetViewController going to load columns: {0}.", string.Join(", ", resultSet.ColumnNames));

			if (false == InitializeEditRowHelper(ref error))
			{
				return false;
			}

			// Now we need to verify every column we have here actually exists in our loaded 
			// columns.
			// If they dont', we need to show an error and bomb out
			List<string> columnNamesMissing = new List<string>();

			// Foreach column name
			foreach (HSResultSetUpdateValueEntry entry in updatedEntries)
			{
				uint column = entry.Column;

				// And now the columnName
				string columnName = resultSet.ColumnNames[(int)column];

				// Verify its in the list of columns
				bool columnMissing = true;
				foreach (HSEditRowColumn thisColumn in editRowHelper.TableColumns)
				{
					if (thisColumn.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
					{
						// Found it
						columnMissing = false;

						break;
					}
				}

				// If missing, add to our running list
				if (columnMissing)
				{
					columnNamesMissing.Add(columnName);
				}
			}

			// If we have a invalid columns, we must display this to the end user
			if (columnNamesMissing.Count != 0)
			{
				string errorMessage = null;

				// One error
				if (1 == columnNamesMissing.Count)
				{
					errorMessage = string.Format("Could not find column '{0}' on table '{1}'. Does your query include aliases? That can cause this issue.",
						columnNamesMissing.First(),
						string.Join(".", tablePath));
				}
				else
				{ // Multiple errors, list all columns in the message

					errorMessage = string.Format("Could not find columns '{0}' on table '{1}'. Does your query include aliases? That can cause this issue.",
						string.Join(", ", columnNamesMissing),
						string.Join(".", tablePath));
				}

				error = errorMessage;
				return false;
			}

			// The column count has to be the same
			if (resultSet.ColumnNames.Count < editRowHelper.TableColumns.Count)
			{
				error = "Column count is invalid";
				HSLogHelper.LogWarning("resultSet.ColumnNames.Count is < editRowHelper.TableColumns.Count. Performing false tasks.");
				return false;
			}

			// These are the editing values
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			// These are the values we started with - useful for manual updates
			Dictionary<string, object> origionalValues = new Dictionary<string, object>();

			// Prevent thread racing
			System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(0.1));

			// Only this row's edits are marked
			foreach (HSEditRowColumn tableColumn in editRowHelper.TableColumns)
			{
				tableColumn.HasBeenModified = false;
			}

			// Walk each column and assign the updated value
			for (int i = 0; i < updatedRow.Values.Count; i++)
			{
				// Column Name
				string columnName = resultSet.ColumnNames[i];

				// find the colum name in our columns list

				int idx = -1;
				for (int j = 0; j < editRowHelper.TableColumns.Count; j++)
				{
					if (editRowHelper.TableColumns[j].ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
					{
						idx = j;
						break;
					}
				}

				// Not found
				if (-1 == idx)
				{
					HSLogHelper.LogInfoFormat("WARNING: Failed to find column named %@ in loadedColumns (not found).", columnName);
					continue;
				}
				else if (idx >= updatedRow.Values.Count)
				{
					// Failed to find it?
					HSLogHelper.LogInfoFormat("WARNING: Failed to find column named %@ in loadedColumns (outside of range).", columnName);
					continue;
				}

				// This is the value we started with
				object columnValue = updatedRow.Values[i];
				editRowHelper.TableColumns[idx].InitialColumnValue = columnValue;

				// Tell it we have modifications
				updatedValues[columnName] = columnValue;
				origionalValues[columnName] = columnValue;
				editRowHelper.TableColumns[idx].ColumnCurrentValue = columnValue;

				foreach (HSResultSetUpdateValueEntry entry in updatedEntries)
				{
					if (i == entry.Column)
					{
						// Tell our updated values hash to report this value as the updated value
						updatedValues[columnName] = entry.UpdatedValue;

						// And Keep track of the origional value
						origionalValues[columnName] = entry.OrigionalValue;

						// Set the current column value and the orig value
						editRowHelper.TableColumns[idx].InitialColumnValue = entry.OrigionalValue;
						editRowHelper.TableColumns[idx].ColumnCurrentValue = entry.UpdatedValue;
						editRowHelper.TableColumns[idx].HasBeenModified = true;
					}
				}
			}

			editRowHelper.InitialColumnValues = origionalValues;

			return true;
		}

		// This is the function we use to batch our queries in
		private string LoadQuery(ref string error)
		{
			List<string> toReturn = new List<string>();

			// There has been at least one update
			if (0 != NumberOfUpdates)
			{
				string updateQuery = GenerateUpdateStatement(ref error);

				if (!string.IsNullOrEmpty(updateQuery))
				{
					toReturn.Add(updateQuery);
				}
				else if (!string.IsNullOrEmpty(error))
				{
					toReturn.Add(string.Format("/* Error generating update: {0}\r\n*/", error));
				}
				else
				{
					toReturn.Add("/* Error generating update (false details available) */");
				}
			}

			return string.Join("\r\n", toReturn);
		}
	}
}

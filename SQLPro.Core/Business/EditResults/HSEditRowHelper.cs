/*
 * Models one table row being edited or inserted, where each column records its initial, default
 * and current values plus key, identity, nullability and modified flags. The helper holds these
 * columns, the original values keyed by name and the table path, and its load, apply and generate
 * methods are virtual so a subclass can supply them. In this base class they do nothing. The load
 * methods leave error untouched, LoadColumnDetails and ApplyChanges return false, and both
 * generators return an empty string.
 */
using SQLPro.Core.Chilkat;
using System.Collections.Generic;

namespace SQLPro.Core.Business.EditResults
{
    public class HSEditRowColumn
    {
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        /// <summary>
        /// The initial, default and current values are kept apart, so a column can compare what was
        /// read with what is now set. HasBeenModified is its own flag and is not derived from them
        /// here.
        /// </summary>
        public object InitialColumnValue { get; set; }
        public object ColumnDefaultValue { get; set; }
        public object ColumnCurrentValue { get; set; }

        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool HasBeenModified { get; set; }
    }

    /// <summary> 
    /// This will help abstract the edit row fetures.
    /// Each DBMS will extend this class to customize the fetures such as identifier escaping, etc.
    /// </summary>
    public class HSEditRowHelper
    {
        public List<HSEditRowColumn> TableColumns { get; set; }

        /// <summary>
        /// We will store this so we can perform updates without readding the original values
        /// </summary>
        public Dictionary<string, object> InitialColumnValues { get; set; }

        /// <summary>
        /// The path describing the current row. I.e.
        /// 
        /// Core.Sales.Customer
        /// 
        /// etc.
        /// </summary>
        public List<string> TablePath { get; set; }

        /// <summary>
        /// The constructor overwrites this initializer, and its isInsert parameter defaults to
        /// false.
        /// </summary>
        public bool IsInsert { get; set; } = false;

        public HSEditRowHelper(bool isInsert = false)
        {
            this.IsInsert = isInsert;
            // The column list and initial values start empty, never null. TablePath is not set and
            // stays null until assigned.
            this.TableColumns = new List<HSEditRowColumn>();
            this.InitialColumnValues = new Dictionary<string, object>();
        }

        /// <summary>
        /// Passing specific column names will only load specific columns in the table
        /// </summary>
        /// <param name="columnsToLoad"></param>
        /// <param name="error"></param>
        public virtual void LoadTableColumns(List<string> columnsToLoad, ref string error)
        {

        }

        public virtual void LoadColumnsForInsert(ref string error)
        {

        }

        /// <summary>
        /// This will populate the columns loaded to have basic details such as IsPrimary, IsNullable, etc.
        /// </summary>
        /// <returns></returns>
        public virtual bool LoadColumnDetails(List<HSEditRowColumn> rowEntries, ref string error)
        {
            // Returns false without touching rowEntries or error.
            return false;
        }

        public virtual bool ApplyChanges(ref string error)
        {
            return false;
        }

        /// <summary>
        /// Generates an Insert statement
        /// </summary>
        /// <returns></returns>
        public virtual string GeenerateInsert()
        {
            return string.Empty;
        }

        /// <summary>
        /// Generate an Update statment
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateUpdate()
        {
            return string.Empty;
        }
    }
}

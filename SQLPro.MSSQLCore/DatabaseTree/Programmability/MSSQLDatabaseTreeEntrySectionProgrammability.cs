/*
 * Represents the fixed Programmability folder of an MSSQL database tree. It shows a folder icon
 * and label and has a context menu with a new-query item and a refresh item. At construction it
 * adds a single Stored Procedures section, which loads its own children. This class does not
 * override child loading, so the section created in the constructor is its only child.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.MSSQLCore.DatabaseTree.Programmability.StoredProcedures;
using System.Windows.Controls;

namespace SQLPro.MSSQLCore.DatabaseTree.Programmability
{
    public class MSSQLDatabaseTreeEntrySectionProgrammability : SQLProDatabaseTreeEntry
    {
        #region Public Properties

        /// <summary>
        /// Does this entry load children
        /// </summary>
        public sealed override bool CanHaveChildren => true;

        #endregion Public Properties

        #region SQLProDatabaseTreeBaseEntry Members

        public override string DisplayName
        {
            get
            {
                return "Programmability";
            }
        }

        public override sealed string Identifier
        {
            get
            {
                return $"{this.GetType().Name}Programmability";
            }
        }

        public override sealed ContextMenu ContextMenu
        {
            get
            {
                return new ContextMenu()
                {
                    Items =
                    {
                         SQLProDatabaseTreeEntry.NewQueryMenuItem,
                        new Separator(),
                        RefreshMenuItem,
                    },
                };
            }
        }


        /// <summary>
        /// The child is added once, here, so the folder has it without running any query, and the
        /// child shares the same connection details.
        /// </summary>
        public MSSQLDatabaseTreeEntrySectionProgrammability(SQLProDBC dbc) : base(dbc)
        {
            var storedProceduresDatabaseTreeEntrySection = new MSSQLDatabaseTreeEntrySectionStoredProcedures(dbc);
            this.Children.Add(storedProceduresDatabaseTreeEntrySection);
        }

        public override string StyleName => "imageAndLabelTemplate";

        public override string Image
        {
            get
            {
                return PathForImageName("DatabaseTree-Folder.png");
            }
        }
        #endregion SQLProDatabaseTreeBaseEntry Members
    }
}

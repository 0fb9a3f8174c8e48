namespace SQLPro.PostgresCore.AlterTable
{
	/// <summary>
	/// Model holding information about one column mapping from a foreign key.
	/// </summary>
	public class PostgresForeignKeyColumnMapModel
	{
        /// <summary>
        /// The column in this table
        /// </summary>
		public string LocalColumn { get; set; }
        /// <summary>
        /// The column in the target table.
        /// </summary>
		public string TargetColumn { get; set; }

		public PostgresForeignKeyColumnMapModel Clone()
		{
			return new PostgresForeignKeyColumnMapModel()
			{
				LocalColumn = LocalColumn,
				TargetColumn = TargetColumn
			};
		}
	}
}

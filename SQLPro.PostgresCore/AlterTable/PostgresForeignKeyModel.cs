namespace SQLPro.PostgresCore.AlterTable
{
	using System.Collections.Generic;

	public class PostgresForeignKeyModel
	{
        /// <summary>
        /// The name of the key.
        /// </summary>
		public string KeyName { get; set; }
        /// <summary>
        /// The local table where this key is referencing from.
        /// </summary>
		public IList<string> LocalTable { get; set; }
        /// <summary>
        /// The target table where this key is referencing to.
        /// </summary>
		public IList<string> TargetTable { get; set; }
        /// <summary>
        /// Mapping containing local and target columns to use.
        /// </summary>
		public IList<PostgresForeignKeyColumnMapModel> ColumnMapping { get; set; }
        /// <summary>
        /// What to do on an update.
        /// </summary>
		public string OnUpdate { get; set; }
        /// <summary>
        /// What to do on a delete.
        /// </summary>
		public string OnDelete { get; set; }
        /// <summary>
        /// Any comments.
        /// </summary>
		public string Comment { get; set; }

        /// <summary>
        /// Whether or not this is a new key.
        /// </summary>
		public bool IsNewKey { get; set; }
		public PostgresForeignKeyModel ModifiedKey { get; set; }

		public PostgresForeignKeyModel()
		{
            this.ColumnMapping = new List<PostgresForeignKeyColumnMapModel>();
		}
	}
}

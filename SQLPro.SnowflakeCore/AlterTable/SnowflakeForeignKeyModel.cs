using System.Collections.Generic;

namespace SQLPro.SnowflakeCore.AlterTable
{
  public class SnowflakeForeignKeyModel
  {
    public string KeyName { get; set; }
    public IList<string> LocalTable { get; set; }
    public IList<string> TargetTable { get; set; }
    public IList<SnowflakeForeignKeyColumnMapModel> ColumnMapping { get; set; }
    public string OnUpdate { get; set; }
    public string OnDelete { get; set; }

    // When editing an existing foreign key... in the event of a key change it will
    // remove the old key and create the new key. This allows the alter table process
    // to know that it needs to recreate it.
    public bool IsNewKey { get; set; }

    // If this is set, it represents the key we want to alter. KeyName will hold the new value.
    public SnowflakeForeignKeyModel ModifiedKey { get; set; }
  }
}

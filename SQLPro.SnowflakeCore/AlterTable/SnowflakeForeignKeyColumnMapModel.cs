/*
 * Holds one local-to-target column pair of a foreign key; Clone returns a new instance with both
 * names copied.
 */
namespace SQLPro.SnowflakeCore.AlterTable
{
  public class SnowflakeForeignKeyColumnMapModel
  {
    public string LocalColumn { get; set; }
    public string TargetColumn { get; set; }

    public SnowflakeForeignKeyColumnMapModel Clone()
    {
      return new SnowflakeForeignKeyColumnMapModel()
      {
        LocalColumn = LocalColumn,
        TargetColumn = TargetColumn
      };
    }
  }
}

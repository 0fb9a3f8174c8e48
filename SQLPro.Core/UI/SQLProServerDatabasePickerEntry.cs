/*
 * One connected server offered by a query tab's database picker, with the databases it lists.
 */
using System.Collections.Generic;

namespace SQLPro.Core.UI
{
    public class SQLProServerDatabasePickerEntry
    {
        public string ConnectionId { get; set; }
        public bool IsSelected { get; set; }
        public string ServerDisplay { get; set; }
        public IEnumerable<string> DatabaseEntries { get; set; }
    }
}

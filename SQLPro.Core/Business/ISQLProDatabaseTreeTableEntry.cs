/*
 * Lets a database tree entry name the table it stands for as a sequence of name parts, the form
 * SQLEscaper.EscapeTablePath takes.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

using System.Collections;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

using Jalsanix.Core;
using Jalsanix.Core.Models;

namespace SQLPro.Core.Business
{
    public interface ISQLProDatabaseTreeTableEntry
    {
        // 2 Types possible: 1/2 and 1/2/3 for schemas
        IEnumerable<string> TablePath { get; }
    }
}

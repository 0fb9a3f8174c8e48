/*
 * What the tree hands the execute-procedure window: the procedure's path (schema, name) and the
 * connection it lives on; and one parameter of the procedure as the window asks for its value.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;

namespace SQLPro.Core.UI.ExecuteProcedure
{
    public class SQLProExecuteProcedureModel
    {
        public IEnumerable<string> ProcedurePath { get; set; }
        public SQLProDBC DBC { get; set; }
    }

    public class SQLProExecuteProcedureParameter
    {
        public string Name { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// What the user typed; empty passes NULL.
        /// </summary>
        public string Value { get; set; }
    }
}

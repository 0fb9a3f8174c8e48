/*
 * Declares a void delegate with no parameters, so handlers get no details.
 */
using Jalsanix.Core;
using SQLPro.Core.QueryLoader;
using SQLPro.Core.Helpers;

namespace SQLPro.Core.PreviewQueryWindow
{
    public delegate void OnQueryExecutedSuccessfully();
}

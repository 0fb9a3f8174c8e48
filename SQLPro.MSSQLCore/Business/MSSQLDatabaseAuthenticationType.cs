/*
 * Names the two ways of authenticating to SQL Server, each with a Description attribute text.
 */
using SQLPro.Core;
using SQLPro.Core.Business;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SQLPro.MSSQLCore.Business
{
    public enum MSSQLDatabaseAuthenticationType
    {
        [Description("SQL Authentication.")]
        SQLAuthentication = 0,
        [Description("Windows Authentication.")]
        WindowsAuthentication = 1,
    }
}

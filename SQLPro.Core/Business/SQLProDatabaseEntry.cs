/*
 * Holds a database name and whether the user has permission on it, both freely settable.
 */
using System.Windows;
using Jalsanix.Core;
using Chilkat;
using Newtonsoft.Json;

namespace SQLPro.Core.Business
{
	public class SQLProDatabaseEntry
	{
		public string DatabaseName { get; set; }
		public bool UserHasPermission { get; set; }
		public SQLProDatabaseEntry()
		{

		}
	}
}

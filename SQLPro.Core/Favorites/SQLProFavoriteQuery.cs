/*
 * Holds a favorite's name and SQL text, passing each assignment through the base class's SetField.
 */
using Jalsanix.Core;
using System.Xml.Serialization;

namespace SQLPro.Core.Favorites
{
	public class SQLProFavoriteQuery : HSNotifyPropertyChanged
	{
		private string name;
		public string Name
		{
			get { return name; }
			set { SetField(ref name, value, "Name"); }
		}

		private string query;
		public string Query
		{
			get { return query; }
			set { SetField(ref query, value, "Query"); }
		}
	}
}

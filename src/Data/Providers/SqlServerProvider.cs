/*
 * Connects through SqlClient in one of two ways. Inside SQL Server it uses the caller's context
 * connection. Otherwise it uses the server and database set in the properties, which default to
 * "(local)" and "q".
 */
using Microsoft.SqlServer.Server;

namespace SolreNia.Data.Providers 
{
	/// <summary>
	/// Summary description for SqlServerProvider.
	/// </summary>
	public class SqlServerProvider : BaseFactoryProvider
	{
		#region properties
		string _server = "(local)";
		string _database = "q";
		#endregion
		#region proterties
		public string Server { get { return _server; } set { _server = value; } }
		public string Database { get { return _database; } set { _database = value; } }
		#endregion

		#region overridables implementations
		protected override string FactoryName { get { return "System.Data.SqlClient"; } }
		protected override string BuildConnectionString() 		
		{
			if( SqlContext.IsAvailable )
			{
				return "context connection=true";
			}
			// For example, Server "db1" and Database "sales" give "Data Source=db1;Initial
			// Catalog=sales;Integrated Security=True".
			return string.Format( "Data Source={0};Initial Catalog={1};Integrated Security=True", _server, _database );
		}
		#endregion

		#region overrides
		public override string ToString() 
		{
			return base.ToString();
		}
		#endregion

	}
}

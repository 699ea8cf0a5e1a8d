// Stand-in for SQL Server's database (SQL Server cannot run here and is not rebuilt): an ADO.NET
// provider that Core reaches through DbProviderFactories.GetFactory("System.Data.SqlClient").
// It hands the T-SQL on to SQLite (Mono.Data.Sqlite) after rewriting the forms that Core sends.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;

namespace SqlServerStandIn
{
	public sealed class SqlServerFactory : DbProviderFactory
	{
		public static readonly SqlServerFactory Instance = new SqlServerFactory();

		/// <summary>
		/// Replaces the registered row of "System.Data.SqlClient" (Mono keeps its built-in one whatever
		/// app.config says), so that GetFactory hands out this stand-in.
		/// </summary>
		public static void Register()
		{
			MethodInfo table = typeof( DbProviderFactories ).GetMethod( "GetProviderTable", BindingFlags.Static | BindingFlags.NonPublic );
			DataTable providers = (DataTable)table.Invoke( null, null );
			providers.Columns["AssemblyQualifiedName"].ReadOnly = false;
			foreach( DataRow row in providers.Rows )
				if( (string)row["InvariantName"] == "System.Data.SqlClient" )
					row["AssemblyQualifiedName"] = typeof( SqlServerFactory ).AssemblyQualifiedName;
		}

		public override DbConnection CreateConnection()
		{
			return new SqlServerConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SqlServerCommand();
		}

		public override DbParameter CreateParameter()
		{
			return new SqlParameter();
		}
	}
}

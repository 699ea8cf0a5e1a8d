using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Xunit;

namespace Core.Tests
{
	/// <summary>A fresh database q on the stand-in, with the schema of sql/q.sql, for the tests of the Database collection</summary>
	public class Database
	{
		public Database()
		{
			string folder = Path.Combine( Path.GetTempPath(), "q-tests-" + Guid.NewGuid().ToString( "N" ) );
			Environment.SetEnvironmentVariable( "SQLSERVER_STANDIN_DATA", folder );
			SqlServerStandIn.SqlServerFactory.Register();
			SqlServerStandIn.SqlPipeStandIn.Register();
			SqlServerStandIn.SqlClientStandIn.Register();
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while( !File.Exists( Path.Combine( root, "sql", "q.sql" ) ) )
				root = Path.GetDirectoryName( root.TrimEnd( Path.DirectorySeparatorChar ) );
			Sql( File.ReadAllText( Path.Combine( root, "sql", "q.sql" ) ) );
		}

		/// <summary>Runs T-SQL as the host's -sql does and returns the result rows</summary>
		public static DataTable Sql( string sql )
		{
			using( DbConnection connection = DbProviderFactories.GetFactory( "System.Data.SqlClient" ).CreateConnection() )
			{
				connection.ConnectionString = SqlServerStandIn.SqlPipeStandIn.ConnectionString;
				connection.Open();
				DbCommand command = connection.CreateCommand();
				command.CommandText = sql;
				DataTable table = new DataTable();
				using( IDataReader reader = command.ExecuteReader() )
					table.Load( reader );
				return table;
			}
		}

		/// <summary>What an action sends to SqlContext.Pipe (standard output), then the message of its exception</summary>
		public static string Output( Action action )
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut( output );
			try
			{
				action();
			}
			catch( Exception x )
			{
				output.WriteLine( x.Message );
			}
			finally
			{
				Console.SetOut( console );
			}
			return output.ToString();
		}
	}

	[CollectionDefinition( "Database" )]
	public class DatabaseCollection : ICollectionFixture<Database>
	{
	}
}

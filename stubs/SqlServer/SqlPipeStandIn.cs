// Stand-in for SqlContext.Pipe, SQL Server's channel to its client (SQL Server is not rebuilt): under Mono
// SqlContext.Pipe is null and SqlPipe's methods throw. Lib.Harmony patches three members: SqlContext.Pipe
// answers one SqlPipe, SqlPipe.Send(string) writes the message to standard output and SqlPipe.ExecuteAndSend
// runs the command on the database stand-in and writes its rows. SqlContext.IsAvailable stays false.
// Mono inlines the getter SqlContext.get_Pipe: the patch takes effect only under "mono -O=-inline".
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using Microsoft.SqlServer.Server;

namespace SqlServerStandIn
{
	public static class SqlPipeStandIn
	{
		/// <summary>The connection string that Core uses outside SQL Server</summary>
		public const string ConnectionString = "Data Source=(local);Initial Catalog=q;Integrated Security=True";

		static readonly SqlPipe Pipe = (SqlPipe)Activator.CreateInstance( typeof( SqlPipe ), true );

		public static void Register()
		{
			Harmony harmony = new Harmony( "SqlServerStandIn.SqlPipe" );
			harmony.Patch( AccessTools.PropertyGetter( typeof( SqlContext ), "Pipe" ), new HarmonyMethod( typeof( SqlPipeStandIn ), "GetPipe" ) );
			harmony.Patch( AccessTools.Method( typeof( SqlPipe ), "Send", new[] { typeof( string ) } ), new HarmonyMethod( typeof( SqlPipeStandIn ), "Send" ) );
			harmony.Patch( AccessTools.Method( typeof( SqlPipe ), "ExecuteAndSend" ), new HarmonyMethod( typeof( SqlPipeStandIn ), "ExecuteAndSend" ) );
		}

		static bool GetPipe( ref SqlPipe __result )
		{
			__result = Pipe;
			return false;
		}

		static bool Send( string message )
		{
			Console.WriteLine( message );
			return false;
		}

		static bool ExecuteAndSend( SqlCommand command )
		{
			Run( command.CommandText );
			return false;
		}

		/// <summary>Runs T-SQL on the database stand-in and writes the result rows, one line each, the values tab-separated</summary>
		public static void Run( string sql )
		{
			using( DbConnection connection = new SqlServerConnection { ConnectionString = ConnectionString } )
			{
				connection.Open();
				DbCommand command = connection.CreateCommand();
				command.CommandText = sql;
				using( IDataReader reader = command.ExecuteReader() )
					while( reader.Read() )
						Console.WriteLine( string.Join( "\t", Enumerable.Range( 0, reader.FieldCount ).Select( i => Format( reader.GetValue( i ) ) ) ) );
			}
		}

		public static string Format( object value )
		{
			if( value == null || value is DBNull || ( value is INullable && ( (INullable)value ).IsNull ) )
				return "NULL";
			return Convert.ToString( value, CultureInfo.InvariantCulture );
		}
	}
}

// Stand-in for SqlClient's connection to SQL Server (SQL Server is not rebuilt), for the code that opens a
// SqlConnection of its own: Lib.Harmony patches SqlConnection.Open to do nothing, SqlCommand.ExecuteReader and
// ExecuteNonQuery to run the command's text on the database stand-in with its Connection's connection string
// (so the catalog is the one that the code names), and the SqlDataReader members that the code calls to hand on
// to the stand-in's reader, which stands behind a SqlDataReader made without its constructor.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using HarmonyLib;

namespace SqlServerStandIn
{
	public static class SqlClientStandIn
	{
		static readonly ConditionalWeakTable<SqlDataReader, DbDataReader> Readers = new ConditionalWeakTable<SqlDataReader, DbDataReader>();

		public static void Register()
		{
			Harmony harmony = new Harmony( "SqlServerStandIn.SqlClient" );
			harmony.Patch( AccessTools.Method( typeof( SqlConnection ), "Open" ), new HarmonyMethod( typeof( SqlClientStandIn ), "Open" ) );
			harmony.Patch( AccessTools.Method( typeof( SqlCommand ), "ExecuteReader", new[] { typeof( CommandBehavior ) } ), new HarmonyMethod( typeof( SqlClientStandIn ), "ExecuteReader" ) );
			harmony.Patch( AccessTools.Method( typeof( SqlCommand ), "ExecuteNonQuery" ), new HarmonyMethod( typeof( SqlClientStandIn ), "ExecuteNonQuery" ) );
			foreach( string member in new[] { "get_FieldCount", "Read", "GetName", "GetValues", "GetSchemaTable", "Close" } )
				harmony.Patch( AccessTools.Method( typeof( SqlDataReader ), member ), new HarmonyMethod( typeof( SqlClientStandIn ), member.Replace( "get_", "" ) ) );
		}

		static bool Open()
		{
			return false;
		}

		static DbCommand StandInCommand( SqlCommand command )
		{
			SqlServerConnection connection = new SqlServerConnection { ConnectionString = command.Connection.ConnectionString };
			connection.Open();
			DbCommand standIn = connection.CreateCommand();
			standIn.CommandText = command.CommandText;
			return standIn;
		}

		static bool ExecuteReader( SqlCommand __instance, ref SqlDataReader __result )
		{
			DbCommand command = StandInCommand( __instance );
			using( command.Connection )
			{
				__result = (SqlDataReader)FormatterServices.GetUninitializedObject( typeof( SqlDataReader ) );
				Readers.Add( __result, command.ExecuteReader() );
			}
			return false;
		}

		static bool ExecuteNonQuery( SqlCommand __instance, ref int __result )
		{
			DbCommand command = StandInCommand( __instance );
			using( command.Connection )
				__result = command.ExecuteNonQuery();
			return false;
		}

		static DbDataReader Reader( SqlDataReader reader )
		{
			DbDataReader standIn;
			Readers.TryGetValue( reader, out standIn );
			return standIn;
		}

		static bool FieldCount( SqlDataReader __instance, ref int __result )
		{
			__result = Reader( __instance ).FieldCount;
			return false;
		}

		static bool Read( SqlDataReader __instance, ref bool __result )
		{
			__result = Reader( __instance ).Read();
			return false;
		}

		static bool GetName( SqlDataReader __instance, int i, ref string __result )
		{
			__result = Reader( __instance ).GetName( i );
			return false;
		}

		static bool GetValues( SqlDataReader __instance, object[] values, ref int __result )
		{
			__result = Reader( __instance ).GetValues( values );
			return false;
		}

		static bool GetSchemaTable( SqlDataReader __instance, ref DataTable __result )
		{
			__result = Reader( __instance ).GetSchemaTable();
			return false;
		}

		static bool Close( SqlDataReader __instance )
		{
			Reader( __instance ).Close();
			return false;
		}
	}
}

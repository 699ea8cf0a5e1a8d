// The start of the assembly Core: it does SQL Server's part in calling the assembly's
// [SqlFunction], [SqlProcedure] and [SqlUserDefinedAggregate] entry points, and runs T-SQL
// (-sql "<T-SQL>" or -f file.sql) on the database stand-in stubs/SqlServer.
using System;
using System.Collections;
using System.IO;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.SqlServer.Server;
using SqlServerStandIn;

namespace Host
{
	public static class Program
	{
		/// <summary>
		/// Fail compares its message with this text to return exit code 2 for a usage error instead
		/// of 1.
		/// </summary>
		const string Usage = "usage: Host.exe <Class>.<Method> [arg ...] | <AggregateClass> [value ...] | -sql \"<T-SQL>\" | -f file.sql";

		public static int Main( string[] args )
		{
			SqlServerStandIn.SqlServerFactory.Register();
			SqlServerStandIn.SqlPipeStandIn.Register();
			SqlServerStandIn.SqlClientStandIn.Register();
			try
			{
				return Run( args );
			}
			catch( Exception x )
			{
				string message = x.GetType().Name + ": " + x.Message;
				// Chains every inner exception onto one line, as in "X: a ---> Y: b".
				for( Exception inner = x.InnerException; inner != null; inner = inner.InnerException )
					message += " ---> " + inner.GetType().Name + ": " + inner.Message;
				return Fail( message );
			}
		}

		/// <summary>
		/// Tries, in order: -sql or -f with exactly one argument; a type marked as an aggregate,
		/// named by the whole first argument; then Class.Method. Anything else prints the usage and
		/// returns 2.
		/// </summary>
		static int Run( string[] args )
		{
			Assembly core = typeof( SolreNia.SQLTools ).Assembly;
			if( args.Length == 0 )
				return Fail( Usage );
			if( ( args[0] == "-sql" || args[0] == "-f" ) && args.Length == 2 )
			{
				SqlPipeStandIn.Run( args[0] == "-f" ? File.ReadAllText( args[1] ) : args[1] );
				return 0;
			}
			string name = args[0];
			string[] values = args.Skip( 1 ).ToArray();
			// The last dot splits off the method, so
			// "SolreNia.Text.Tokenizer.SQLTextTokenizer.TokenizerGenericFrequency" gives that
			// class and TokenizerGenericFrequency.
			int dot = name.LastIndexOf( '.' );
			Type aggregate = FindType( core, name );
			if( aggregate != null && aggregate.IsDefined( typeof( SqlUserDefinedAggregateAttribute ), false ) )
			{
				Console.WriteLine( SqlPipeStandIn.Format( RunAggregate( aggregate, values ) ) );
				return 0;
			}
			Type type = dot > 0 ? FindType( core, name.Substring( 0, dot ) ) : null;
			// Takes the first public static method of that name whose parameter count equals the
			// value count and that carries SqlFunction or SqlProcedure.
			MethodInfo method = type == null ? null : type.GetMethods( BindingFlags.Public | BindingFlags.Static ).FirstOrDefault( m =>
				m.Name == name.Substring( dot + 1 ) && m.GetParameters().Length == values.Length
				&& ( m.IsDefined( typeof( SqlFunctionAttribute ), false ) || m.IsDefined( typeof( SqlProcedureAttribute ), false ) ) );
			if( method == null )
				return Fail( Usage );
			// Each argument is its own column, so an object parameter's type is chosen per value:
			// "12" gives int, "1.5" double and "abc" text.
			object[] arguments = method.GetParameters().Select( ( p, i ) => ToType( values[i], p.ParameterType, new[] { values[i] } ) ).ToArray();
			object result = Invoke( method, null, arguments );
			SqlFunctionAttribute function = (SqlFunctionAttribute)method.GetCustomAttributes( typeof( SqlFunctionAttribute ), false ).FirstOrDefault();
			// Table-valued function: each enumerated item is passed first to the fill-row method,
			// whose out values Invoke writes back into row. They print tab-separated, one line per
			// row.
			if( function != null && !string.IsNullOrEmpty( function.FillRowMethodName ) )
			{
				MethodInfo fill = type.GetMethod( function.FillRowMethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static );
				foreach( object item in (IEnumerable)result )
				{
					object[] row = new object[fill.GetParameters().Length];
					row[0] = item;
					Invoke( fill, null, row );
					Console.WriteLine( string.Join( "\t", row.Skip( 1 ).Select( SqlPipeStandIn.Format ) ) );
				}
			}
			else if( method.ReturnType != typeof( void ) )
				Console.WriteLine( SqlPipeStandIn.Format( result ) );
			return 0;
		}

		/// <summary>Init, Accumulate for each value, Terminate, as SQL Server runs an aggregate</summary>
		public static object RunAggregate( Type type, string[] values )
		{
			object aggregate = Activator.CreateInstance( type );
			Invoke( type.GetMethod( "Init" ), aggregate, new object[0] );
			MethodInfo accumulate = type.GetMethod( "Accumulate" );
			// The whole value list is the column, so an object parameter gets one type for all
			// values: "1" and "2.5" both become double, "1" and "x" both stay text.
			Type valueType = accumulate.GetParameters()[0].ParameterType;
			foreach( string value in values )
				Invoke( accumulate, aggregate, new object[] { ToType( value, valueType, values ) } );
			return Invoke( type.GetMethod( "Terminate" ), aggregate, new object[0] );
		}

		/// <summary>
		/// Converts an argument text to a parameter's type; NULL gives the type's null. The values of an object
		/// parameter are one column of one type: int when all read as int, else double when all read as numbers,
		/// else text (a number that would not print back to the same text stays text).
		/// </summary>
		public static object ToType( string text, Type type, string[] column )
		{
			if( type.IsByRef )
				type = type.GetElementType();
			if( text == "NULL" )
			{
				// SqlTypes such as SqlString have a static Null field. Otherwise object gets
				// DBNull, value types their default (int 0) and reference types null.
				FieldInfo nullField = type.GetField( "Null", BindingFlags.Public | BindingFlags.Static );
				if( nullField != null )
					return nullField.GetValue( null );
				if( type == typeof( object ) )
					return DBNull.Value;
				return type.IsValueType ? Activator.CreateInstance( type ) : null;
			}
			if( type == typeof( object ) )
				type = new[] { typeof( int ), typeof( double ) }.FirstOrDefault( t => column.All( v => v == "NULL" || Reads( v, t ) ) ) ?? typeof( string );
			if( type == typeof( string ) )
				return text;
			if( type == typeof( SqlDateTime ) )
				return new SqlDateTime( DateTime.Parse( text, CultureInfo.InvariantCulture ) );
			return Convert.ChangeType( text, type, CultureInfo.InvariantCulture );
		}

		static bool Reads( string text, Type type )
		{
			try
			{
				// Round-trip check: "007" parses as 7 but prints as "7", so it is not read as int.
				return Convert.ToString( Convert.ChangeType( text, type, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture ) == text;
			}
			catch( FormatException )
			{
				return false;
			}
			catch( OverflowException )
			{
				return false;
			}
		}

		static Type FindType( Assembly core, string name )
		{
			return core.GetTypes().FirstOrDefault( t => t.FullName == name || t.Name == name );
		}

		static object Invoke( MethodInfo method, object target, object[] arguments )
		{
			try
			{
				return method.Invoke( target, arguments );
			}
			catch( TargetInvocationException x )
			{
				// Rethrows the invoked method's own exception with its stack trace, so Main
				// reports that type. The throw after it only satisfies the compiler, which cannot
				// see that Throw never returns.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( x.InnerException ).Throw();
				throw;
			}
		}

		static int Fail( string message )
		{
			Console.Error.WriteLine( message );
			return message == Usage ? 2 : 1;
		}
	}
}

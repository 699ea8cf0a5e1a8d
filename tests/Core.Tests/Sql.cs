using System;
using System.IO;
using System.Reflection;

namespace Core.Tests
{
	/// <summary>Runs an aggregate as SQL Server does: Init, Accumulate for each value, Terminate</summary>
	static class Sql
	{
		public static object Aggregate<T>( params object[] values ) where T : new()
		{
			return Call( Accumulated<T>( values ), "Terminate" );
		}

		/// <summary>Two partial aggregates, each written and read back, the second merged into the first</summary>
		public static object Merged<T>( object[] values1, object[] values2 ) where T : new()
		{
			object[] parts = { Accumulated<T>( values1 ), Accumulated<T>( values2 ) };
			for( int i = 0; i < parts.Length; i++ )
			{
				MemoryStream stream = new MemoryStream();
				Call( parts[i], "Write", new BinaryWriter( stream ) );
				stream.Position = 0;
				parts[i] = new T();
				Call( parts[i], "Read", new BinaryReader( stream ) );
			}
			Call( parts[0], "Merge", parts[1] );
			return Call( parts[0], "Terminate" );
		}

		static object Accumulated<T>( object[] values ) where T : new()
		{
			object aggregate = new T();
			Call( aggregate, "Init" );
			foreach( object value in values )
				Call( aggregate, "Accumulate", value ?? DBNull.Value );
			return aggregate;
		}

		static object Call( object target, string method, params object[] args )
		{
			try
			{
				return target.GetType().GetMethod( method ).Invoke( target, args );
			}
			catch( TargetInvocationException x )
			{
				throw x.InnerException;
			}
		}
	}
}

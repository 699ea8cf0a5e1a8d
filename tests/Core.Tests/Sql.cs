using System;
using System.Reflection;

namespace Core.Tests
{
	/// <summary>Runs an aggregate as SQL Server does: Init, Accumulate for each value, Terminate</summary>
	static class Sql
	{
		public static object Aggregate<T>( params object[] values ) where T : new()
		{
			object aggregate = new T();
			Call( aggregate, "Init" );
			foreach( object value in values )
				Call( aggregate, "Accumulate", value ?? DBNull.Value );
			return Call( aggregate, "Terminate" );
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

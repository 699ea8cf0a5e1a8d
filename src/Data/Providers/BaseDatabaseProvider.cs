/*
 * Base for database access that turns SQL text into executers on a connection supplied by the
 * subclass through CreateConnection. The connection string comes from BuildConnectionString.
 * Queries return the executer as an IReader for the caller to read and dispose; non-queries return
 * the affected-row count.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.SqlServer.Server;

namespace SolreNia.Data.Providers 
{
	/// <summary>
	/// Summary description for BaseDatabaseProvider.
	/// </summary>
	public abstract class BaseDatabaseProvider 
	{
		#region overridables
		protected abstract IDbConnection CreateConnection();
		#endregion

		#region methods
		public IReader GetTableReader( string sql ) 
		{
			return GetTableReader( sql, null );
		}
		public IReader GetTableReader( string sql, IDbDataParameter[] parameter ) 
		{
			if( string.IsNullOrEmpty( sql ) ) 
			{
				throw new ArgumentNullException( "sql" );
			}

			// If the executer cannot be built, the connection is disposed here. Otherwise the
			// returned reader owns the connection and disposes it along with itself.
			IDbConnection conn = CreateConnection();
			try 
			{
				return new BaseDatabaseExecuter( conn, sql, false, parameter );
			} 
			catch( Exception x ) 
			{
				conn.Dispose();
				throw x;
			}
		}
		public int ExecuteNonQuery( string sql ) 
		{
			return ExecuteNonQuery( sql, null );
		}
		public int ExecuteNonQuery( string sql, params IDbDataParameter[] parameter ) 
		{
			if( string.IsNullOrEmpty( sql ) ) 
			{
				throw new ArgumentNullException( "sql" );
			}
			IDbConnection conn = CreateConnection();
			try 
			{
				// The executer is not disposed, so the connection stays open after the count is
				// returned.
				return new BaseDatabaseExecuter( conn, sql, true, parameter ).Pos;
			} 
			catch( Exception x ) 
			{
				conn.Dispose();
				throw x;
			}
		}
		#endregion

		#region factory functions
		virtual protected string BuildConnectionString() 
		{
			return null;
		}
		#endregion
	}
}

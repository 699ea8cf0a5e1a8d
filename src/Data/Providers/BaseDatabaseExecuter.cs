/*
 * Runs one SQL command on a given connection, either as a non-query or as a query. A non-query
 * keeps its affected-row count in Pos. A query keeps its reader open to be consumed row by row
 * through Read, and builds the Columns description from the reader's schema. Reset re-executes the
 * same text with cloned parameters to start over. Dispose releases the reader and the connection
 * that was passed in, after which the members that check for this throw ObjectDisposedException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace SolreNia.Data.Providers 
{
	/// <summary>
	/// Summary description for BaseExecuter.
	/// </summary>
	public class BaseDatabaseExecuter : IReader, IDisposable
	{
		#region properties
		IDbConnection _connection;
		string _command;
		IDbDataParameter[] _parameter;
		IDataReader _reader;
		Columns _columns;
		int _pos;
		#endregion

		#region constructors
		public BaseDatabaseExecuter( IDbConnection connection, string command, bool nonQuery ) : this( connection, command, nonQuery, null )
		{
		}
		public BaseDatabaseExecuter( IDbConnection connection, string command, bool nonQuery, IDbDataParameter[] parameter ) 
		{
			if( connection == null ) 
			{
				throw new ArgumentNullException( "connection" );
			}
			if( string.IsNullOrEmpty( command ) ) 
			{
				throw new ArgumentNullException( "command" );
			}
			_connection = connection;
			_command = command;
			_parameter = parameter;
			try 
			{
				if( nonQuery ) 
				{
					IDbCommand comm = _connection.CreateCommand();
					comm.CommandText = _command;
					comm.CommandTimeout = 300; // 5 minutes
					if( parameter != null ) 
					{
						foreach( IDbDataParameter p in parameter )
						{
							comm.Parameters.Add( p );
						}
					}
					// For a non-query, Pos holds the count returned by ExecuteNonQuery, and no
					// reader or Columns is created.
					_pos = comm.ExecuteNonQuery();
				} 
				else 
				{
					if( _connection == null ) 
					{
						throw new ObjectDisposedException( "BaseDatabaseExecuter" );
					}
					if( _reader != null ) 
					{
						_reader.Dispose();
						_reader = null;
					}
					IDbCommand comm = _connection.CreateCommand();
					comm.CommandText = _command;
					if( parameter != null ) 
					{
						foreach( IDbDataParameter p in parameter )
						{
							comm.Parameters.Add( p );
						}
					}
					// The query path keeps the default command timeout; the 300 seconds above
					// apply only to non-queries.
					_reader = comm.ExecuteReader();
					_pos = 0;
					_columns = new Columns( _reader );
				}
			} 
			catch( Exception x ) 
			{
				// On failure the command text is reported to the SQL Server client pipe when
				// running inside SQL CLR, and to the console otherwise. The exception is then
				// thrown on, and the connection is left for the caller to dispose.
				if( _reader != null ) 
				{
					_reader.Dispose();
				}
				if( SqlContext.IsAvailable )
				{
					((SqlPipe)SqlContext.Pipe).Send( "Error in: " + command + "\n" );
				}
				else
				{
					Console.WriteLine( "Error in: " + command );
				}
				throw x;
		}
		}
		#endregion

		#region properties
		public Columns Columns 
		{ 
			get 
			{
				if( _connection == null ) 
				{
					throw new ObjectDisposedException( "BaseDatabaseExecuter" );
				}
				return _columns;
			} 
		}
		public int Pos 
		{ 
			get 
			{
				if( _connection == null ) 
				{
					throw new ObjectDisposedException( "BaseDatabaseExecuter" );
				}
				return _pos; 
			} 
		}
		#endregion
		#region methods
		public void Reset() 
		{
			if( _connection == null ) 
			{
				throw new ObjectDisposedException( "BaseDatabaseExecuter" );
			}
			if( _reader != null ) 
			{
				_reader.Dispose();
				_reader = null;
			}
			IDbCommand comm = _connection.CreateCommand();
			comm.CommandText = _command;
			if( _parameter != null ) 
			{
				foreach( IDbDataParameter p in _parameter )
				{
					// Parameters are cloned because the originals are already attached to the
					// command executed first. Columns is not rebuilt here.
					comm.Parameters.Add( ( (ICloneable)p ).Clone() );
				}
			}
			_reader = comm.ExecuteReader();
			_pos = 0;
		}
		/// <summary>
		/// Advances skip+1 records, adds one to Pos per record read, and returns the last one as a
		/// Row. For example, skip 2 reads three records and returns the third. At the end of the
		/// data the reader is disposed and null is returned, now and on every later call until
		/// Reset.
		/// </summary>
		public Row Read( int skip ) 
		{
			if( _connection == null ) 
			{
				throw new ObjectDisposedException( "BaseDatabaseReader" );
			}

			if( _reader == null ) 
			{
				return null;
			}
			Row row = null;

			while( true ) 
			{
				if( !_reader.Read() ) 
				{
					_reader.Dispose();
					_reader = null;
					return null;
				}
				_pos += 1;
				if( skip == 0 ) 
				{
					break;
				}
				skip -= 1;
			}

			if( row == null ) 
			{
				row = new Row( _reader );
			}
			return row;
		}
		#endregion

		#region IDisposable Member
		public void Dispose() 
		{
			if( _reader != null ) 
			{
				_reader.Dispose();
				_reader = null;
			}
			if( _connection != null ) 
			{
				_connection.Dispose();
				_connection = null;
			}
		}
		#endregion
	}
}

/*
 * Holds an ordered list of Column objects and lets callers find columns by position or by name.
 * The list is built from an array, from any collection, or from the schema of an open data reader.
 * Name lookups scan the list in order and compare names exactly, case included.
 */
using System;
using System.Collections;
using System.Data;

namespace SolreNia.Data 
{
	/// <summary>
	/// Summary description for Columns.
	/// </summary>
	public class Columns : IEnumerable
	{
		#region properties
		readonly ArrayList _columns;
		#endregion

		#region constructors
		public Columns( Column[] columns ) 
		{
			if( columns == null ) 
			{
				throw new ArgumentNullException( "columns" );
			}

			// The ArrayList constructor copies the elements, so later changes to the caller's
			// array do not affect this list.
			_columns = new ArrayList( columns );
		}
		public Columns( ICollection collection ) 
		{
			if( collection == null ) 
			{
				throw new ArgumentNullException( "collection" );
			}

			_columns = new ArrayList( collection );
		}
		public Columns( IDataReader reader ) 
		{
			if( reader == null ) 
			{
				throw new ArgumentNullException( "reader" );
			}
			DataTable schema = reader.GetSchemaTable();
			if( schema != null ) 
			{
                DataRowCollection rows = schema.Rows;
				_columns = new ArrayList( rows.Count );
				for( int i = 0; i < rows.Count; i++ ) 
				{
					// Columns whose provider-specific type mentions SqlXml are left out. Positions
					// here can then differ from reader ordinals and from the values in a Row,
					// though each Column keeps its reader ordinal. The schema table must have a
					// ProviderSpecificDataType column.
					if( rows[i]["ProviderSpecificDataType"].ToString().IndexOf( "SqlXml" ) < 0 )
					{
						_columns.Add( new Column( rows[i] ) );
					}
				}
			}
		}
		#endregion

		#region properties
		public int Count { get { return _columns.Count; } }
		#endregion
		#region methods
		public int IndexOf( string name ) 
		{
			if( string.IsNullOrEmpty( name ) ) 
			{
				throw new ArgumentNullException( "name" );
			}

			// Returns the index of the first exact match, or -1 when there is none.
			for( int i = 0; i < _columns.Count; i++ ) 
			{
				if( ((Column)_columns[i]).Name == name ) 
				{
					return i;
				}
			}
			return -1;
		}
		#endregion
		#region indexer
		public Column this[ int index ] { get { return (Column)_columns[index]; } }
		public Column this[ string name ] 
		{ 
			get 
			{
				if( string.IsNullOrEmpty( name ) ) 
				{
					throw new ArgumentNullException( "name" );
				}

				foreach( Column c in _columns ) 
				{
					if( c.Name == name ) 
					{
						return c;
					}
				}
				throw new ArgumentException( string.Format( "Column '{0}' not found.", name ) );
			} 
		}
		#endregion
		#region overrides
		public System.Collections.IEnumerator GetEnumerator() 
		{
			return _columns.GetEnumerator();
		}
		public override string ToString() 
		{
			return string.Format( "Columns, Count={0}", _columns.Count );
		}
		#endregion
	}
}

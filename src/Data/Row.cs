/*
 * Holds the field values of one record, taken from an array the caller passes in (kept, not
 * copied) or copied from a reader's current record. Setting a value through the indexer records
 * the value it replaces, and Changed reports whether any such backup exists.
 */
using System;
using System.Data;

namespace SolreNia.Data 
{
	/// <summary>
	/// Summary description for Row.
	/// </summary>
	public class Row 
	{
		#region properties
		object[] _values;
		object[] _backup;
		#endregion

		#region constructors
		public Row( object[] values ) 
		{
			if( values == null ) 
			{
				throw new ArgumentNullException( "values" );
			}

			_values = values;
		}
		public Row( IDataReader reader ) 
		{
			if( reader == null ) 
			{
				throw new ArgumentNullException( "reader" );
			}
			_values = new object[reader.FieldCount];
			reader.GetValues( _values );
		}
		#endregion

		#region properties
		public object[] Values { get { return _values; } set { _values = value; } }
		public int Count { get { return _values.Length; } }
		public bool Changed { get { return _backup != null; } }
		#endregion
		#region indexer
		public object this[ int index ] 
		{ 
			get { return _values[index]; } 
			set 
			{ 
				// The comparison is by reference, so an equal value boxed separately still counts
				// as a change. The backup array is made on the first change, and each slot keeps
				// the earliest value it replaced.
				if( _values[index] != value ) 
				{
					if( _backup == null ) 
					{
						_backup = new object[_values.Length];
					}
					if( _backup[index] == null ) 
					{
						_backup[index] = _values[index];
					}
					_values[index] = value;
				}
			}
		}
		#endregion

		#region overrides
		public override string ToString() 
		{
			return string.Format( "Row, Count={0}, Backup={1}", _values.Length, ( _backup != null ) );
		}
		#endregion
	}
}

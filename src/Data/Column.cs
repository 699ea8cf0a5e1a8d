/*
 * Describes one result-set column as fixed metadata: name, CLR type, size, nullability, key,
 * unique, read-only, auto-increment and long flags, numeric precision and scale, and ordinal. The
 * values come either from constructor arguments or from one row of a reader's schema table, which
 * getInfo reads with fallbacks. Every other member only returns the stored fields.
 */
using System;
using System.Data;

namespace SolreNia.Data 
{
	/// <summary>
	/// Summary description for Column.
	/// </summary>
	public class Column 
	{
		#region properties
		readonly string _name;
		readonly Type _type;
		readonly int _size;
		readonly bool _allowNull;
		readonly bool _isKey;
		readonly bool _isUnique;
		readonly bool _isReadOnly;
		readonly bool _isAutoIncrement;
		readonly bool _isLong;
		readonly int _numericPrecision;
		readonly int _numericScale;
		readonly int _columnOrdinal;
		#endregion
		#region contructors
		/// <summary>
		/// Defaults the type to string.
		/// </summary>
		public Column( string name ) : this( name, typeof(string) )
		{
		}
		public Column( string name, Type type ) 
		{
			// A null or empty name is replaced by a bracketed placeholder, so Name is never empty.
			// A null type is rejected, and this also catches a schema row without a DataType
			// value.
			if( string.IsNullOrEmpty( name ) ) 
			{
				name = string.Format( "[Column{0}]", ( _columnOrdinal + 1 ) );
			}
			if( type == null ) 
			{
				throw new ArgumentNullException( "type" );
			}
			_name = name;
			_type = type;
		}
		public Column( string name, Type type, int size ) : this( name, type )
		{
			_size = size;
		}
		/// <summary>
		/// Flags this overload does not take stay false, and the numbers stay zero.
		/// </summary>
		public Column( string name, Type type, int size, bool allowNull ) : this( name, type )
		{
			_size = size;
			_allowNull = allowNull;
		}
		public Column( string name, Type type, int size, bool allowNull, bool isKey, bool isUnique, bool isReadOnly, bool isAutoIncrement, bool isLong, int numericPrecision, int numericScale ) : this( name, type )
		{
			_size = size;
			_allowNull = allowNull;
			_isKey = isKey;
			_isUnique = isUnique;
			_isReadOnly = isReadOnly;
			_isAutoIncrement = isAutoIncrement;
			_isLong = isLong;
			_numericPrecision = numericPrecision;
			_numericScale = numericScale;
		}
		/// <summary>
		/// Reads one row of IDataReader.GetSchemaTable(). Name and type go through the chained
		/// constructor first. The rest is then filled from the same row, with false or 0 for
		/// columns that are absent or DBNull.
		/// </summary>
		public Column( DataRow schema ) : this( (string)getInfo( schema, null, "ColumnName" ), (Type)getInfo( schema, null, "DataType" ) ) 
		{
			_size = (int)getInfo( schema, 0, "ColumnSize" );
			_columnOrdinal = (int)getInfo( schema, 0, "ColumnOrdinal" );
			_allowNull = (bool)getInfo( schema, false, "AllowDBNull" );
			// Tries IsKey first, and IsKeyColumn only when the table has no IsKey column at all.
			// An IsKey value of DBNull yields false without looking further.
			_isKey = (bool)getInfo( schema, false, "IsKey", "IsKeyColumn" );
			_isUnique = (bool)getInfo( schema, false, "IsUnique" );
			_isReadOnly = (bool)getInfo( schema, false, "IsReadOnly" );
			_isAutoIncrement = (bool)getInfo( schema, false, "IsAutoIncrement" );
			_isLong = (bool)getInfo( schema, false, "IsLong" );
			// Precision and scale go through Convert.ChangeType, so a boxed value of another
			// numeric type is accepted. ColumnSize and ColumnOrdinal above are unboxed straight to
			// int and must already be Int32.
			_numericPrecision = (int)Convert.ChangeType( getInfo( schema, 0, "NumericPrecision" ), typeof(int) );
			_numericScale = (int)Convert.ChangeType( getInfo( schema, 0, "NumericScale" ), typeof(int) );
		}
		#endregion
		#region properties
		public string Name { get { return _name; } }
		public Type Type { get { return _type; } }
		public int Size { get { return _size; } }
		public bool AllowNull { get { return _allowNull; } }
		public bool IsKey { get { return _isKey; } }
		public bool IsUnique { get { return _isUnique; } }
		public bool IsReadOnly { get { return _isReadOnly; } }
		public bool IsAutoIncrement { get { return _isAutoIncrement; } }
		public bool IsLong { get { return _isLong; } }
		public int NumericPrecision { get { return _numericPrecision; } }
		public int NumericScale { get { return _numericScale; } }
		public int ColumnOrdinal { get { return _columnOrdinal; } }
		#endregion

		#region overrides
		public override string ToString() 
		{
			return string.Format( "Column, Name={0}, Type={1}", _name, _type.Name );
		}
		#endregion

		#region read schema
		/// <summary>
		/// Returns the value of the first listed column that exists in the row. A missing column
		/// makes the DataRow indexer throw ArgumentException, which is caught so the next name is
		/// tried. An existing column holding null or DBNull returns def at once. If none of the
		/// names exists, def is returned.
		/// </summary>
		static object getInfo( DataRow schema, object def, params string[] columns ) 
		{
			foreach( string c in columns )
			{
				try
				{
					object o = schema[c];
					if( o == null || o is DBNull )
					{
						return def;
					}
					return o;
				}
				catch( ArgumentException )
				{
				}
			}
			return def;
		}
		#endregion
	}
}

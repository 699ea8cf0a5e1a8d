using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// SQL CLR aggregate for the <see cref="MaxProperty" /> property.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.UserDefined, //use this serialization format
        MaxByteSize = 8000)]
    public class SQLUnderstandMaxProperty : BaseDataProperty, IBinarySerialize
    {
        /// <summary>
        /// Initialize the aggregate
        /// </summary>
        public void Init()
        {
            // MaxProperty keeps its default capacity of five, so the result lists at most five
            // values.
            init(new MaxProperty());
        }


        /// <summary>
        /// <see cref="IDataProperty.Process(Object)" />
        /// </summary>
        /// <param name="value">this value will help us to determine quality of the data</param>
        public void Accumulate(Object value)
        {
            accumulate( value );
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue" />
        /// </summary>
        public void Merge(SQLUnderstandMaxProperty property)
        {
            // The other partial's kept values are replayed into this one, and duplicates are
            // dropped.
            merge(property.GetDataProperty());
        }


        /// <summary>
        /// Finalize the aggregate
        /// </summary>
        /// <returns>aggregated value</returns>
        public object Terminate()
        {
            // The largest value comes first, e.g. "9 | 7 | 5".
            return terminate();
        }


        /// <summary>
        /// <see cref="IBinarySerialize.Read" />
        /// </summary>
        /// <param name="r"></param>
        public void Read(BinaryReader r)
        {
            read(r);
        }


        /// <summary>
        /// <see cref="IBinarySerialize.Write" />
        /// </summary>
        /// <param name="w"></param>
        public void Write(BinaryWriter w)
        {
            // Up to five stored values go into the state, so their size counts against the 8000
            // byte limit.
            write(w);
        }


    }

    /// <summary>
    /// Transport struct for the data list which is returned from the table valued method <see cref="SQLUnderstandDataProperties.PropertyListData" />.
    /// </summary>
    public struct SchemaItem
    {
        string _column;
        string _name;
        string _value;
        string _description;

        /// <summary>
        /// Factory
        /// </summary>
        public SchemaItem(string column, string name, string value, string description)
        {
            // Holds the same fields as DataItem, without the type name.
            _column = column;
            _name = name;
            _value = value;
            _description = description;
        }


        /// <summary>
        /// Returns column name
        /// </summary>
        public string Column
        {
            get
            {
                return _column;
            }
        }

        /// <summary>
        /// Returns data property name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }


        /// <summary>
        /// Returns the whole property string (property name and the value).
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
        }


        /// <summary>
        /// Returns short description of the used data property.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }


    }


    /// <summary>
    /// Transport struct for the data list which is returned from the table valued method <see cref="SQLUnderstandDataProperties.PropertyListDataGeneric" />.
    /// </summary>
    public struct DataItem
    {
        string _column;
        string _name;
        string _value;
        string _description;
        string _typeName;


        /// <summary>
        /// Factory
        /// </summary>
        public DataItem(string column, string name, string value, string description, string typeName)
        {
            // The field order matches the columns of the table definitions and the out parameters
            // of fillRow.
            _column = column;
            _name = name;
            _value = value;
            _description = description;
            // Full type name of the data property, e.g.
            // "SolreNia.Understand.Properties.MaxProperty" for MaxProperty.
            _typeName = typeName;
        }
        


        /// <summary>
        /// Returns column name
        /// </summary>
        public string Column
        {
            get
            {
                return _column;
            }
        }

        /// <summary>
        /// Returns data property name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }


        /// <summary>
        /// Returns the whole property string (property name and the value).
        /// </summary>
        public string Value
        {
            get
            {
                // Holds only the string form of the property's result; the property name is in
                // Name.
                return _value;
            }
        }


        /// <summary>
        /// Returns short description of the used data property.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Gets name of the data type.
        /// </summary>
        public string TypeName
        {
            get
            {
                return _typeName;
            }
        }


    }


}

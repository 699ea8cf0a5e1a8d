using System;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// SQL CLR aggregate for the DataProperty property. It uses standard interface <see cref="IDataProperty" /> and
    /// accumulates data. There should be in the input something like this: {type|assembly|optional parameters}+value being tested.
    /// The value '{NULL}' stands for the null value.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.UserDefined, //use this serialization format
        MaxByteSize = 8000)]
    public class SQLUnderstandDataProperty : IBinarySerialize
    {
        /// <summary>
        /// Result of the latest Process call; Terminate replaces it with its string form.
        /// </summary>
        private object _value;
        /// <summary>
        /// The "{...}" prefix as given on the first row; null until then.
        /// </summary>
        private string _property;
        private IDataProperty _dataProperty;


        /// <summary>
        /// <see cref="Init" />
        /// </summary>
        public void Init()
        {

        }


        /// <summary>
        /// <see cref="Accumulate" />
        /// </summary>
        public void Accumulate(Object val)
        {
            // NULL input is rejected. Callers must map NULL to the text '{NULL}', e.g. with
            // COALESCE as shown in the message.
            if (val is DBNull)
                throw new ArgumentException("Property string is not correct: " + "\nThe format is e.g.: {" +
                    "SolreNia.Understand.Properties.DataTypeRecognised" + "|" + "Core" + "}" + "+" + "COALESCE(AttributName, '{NULL}'");

            string value = val.ToString();

            // first time only
            if (_property == null)
            {
                // first test the format
                if (value.IndexOf('}') < 0 || value[0] != '{')
                    throw new ArgumentException("Property string is not correct: " + value + "\nThe format is e.g.: {" +
                        "SolreNia.Understand.Properties.DataTypeRecognised" + "|" + "Core" + "}");

                // get the main properties
                string p = value.Substring(1, value.IndexOf('}') - 1);
                // Set only on the first row; later rows skip parsing because it is no longer null.
                _property = "{" + p + "}";
                // Empty parts are dropped, so "{T||A}" counts as two parts. The parts are type,
                // assembly and optional named parameters. Example:
                // "{SolreNia.Understand.Properties.DataTypeRecognised|Core}abc" gives that type,
                // assembly "Core" and the value "abc".
                string[] properties = p.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                // test the number of properties
                if (properties.Length < 2 || properties.Length > 3)
                    throw new ArgumentException("Property string is not correct: " + p + "\nThe format is e.g.: {" +
                        "SolreNia.Understand.Properties.DataTypeRecognised" + "|" + "Core" + "}");

                string type = properties[0];
                string assembly = properties[1];
                string namedParameters = "";
                if(properties.Length == 3)
                {
                    namedParameters = properties.Length == 3 ? properties[2] : "";
                }
                // A simple assembly name is completed as in the other entry points.
                if (assembly.IndexOf(',') == -1)
                    assembly += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

                // get the instance
                _dataProperty = (IDataProperty)Compiler.CreateInstanceExtern(type, namedParameters, assembly);
            }

            // remove property string from experssion
            value = value.Remove(0, _property.Length);

            // for NULL values use null
            if(value == "{NULL}") value = null;
                
            // Later rows are cut by the prefix length only, so each row must start with a prefix
            // of that same length. The rest of the row, or null for "{NULL}", is processed.
            _value = _dataProperty.Process(value);
        }


        /// <summary>
        /// <see cref="Merge" />
        /// </summary>
        public void Merge(SQLUnderstandDataProperty property)
        {
            // a partial without rows has no property
            if (property._dataProperty == null)
                return;
            // A partial without rows takes over the other's prefix and property, so later Write
            // and Accumulate calls use them.
            if (_dataProperty == null)
            {
                _property = property._property;
                _dataProperty = property._dataProperty;
            }
            else
                _dataProperty.Merge(property._dataProperty);
            // GetValue is used, not Terminate, because Terminate of some properties changes their
            // state; MaxProperty, for example, reverses its list.
            _value = _dataProperty.GetValue();
        }


        /// <summary>
        /// <see cref="Terminate" />
        /// </summary>
        public Object Terminate()
        {
            // without rows there is no property and no value
            if (_dataProperty == null)
                return null;
            object value = _dataProperty.Terminate();
            if (value != null)
            {
                _value = value.ToString();
            }
            else
            {
                _value = null;
            }

            return _value;
        }


        /// <summary>
        /// <see cref="IBinarySerialize.Read" />
        /// </summary>
        /// <param name="r"></param>
        public void Read(BinaryReader r)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The layout is [value, prefix, property] and matches Write. All three may be null
            // before the first row.
            object[] state = (object[])formatter.Deserialize(r.BaseStream);
            _value = state[0];
            _property = (string)state[1];
            _dataProperty = (IDataProperty)state[2];
        }


        /// <summary>
        /// <see cref="IBinarySerialize.Write" />
        /// </summary>
        /// <param name="w"></param>
        public void Write(BinaryWriter w)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // one array, which may hold nulls before the first row
            formatter.Serialize(w.BaseStream, new object[] { _value, _property, _dataProperty });
        }

    }

}

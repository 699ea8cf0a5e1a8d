using System;
using System.IO;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Base class for the SQL CLR aggregates which wrap one <see cref="IDataProperty" />.
    /// </summary>
    public class BaseDataProperty
    {
        /// <summary>
        /// String form of the wrapped property's latest result. It is null when that result was
        /// null, and it is serialized together with the property.
        /// </summary>
        private string _value;
        private IDataProperty _dataProperty;


        /// <summary>
        /// Sets the wrapped data property.
        /// </summary>
        protected void init(IDataProperty dataProperty)
        {
            // Must run before any other member, because accumulate, merge and terminate all
            // dereference the wrapped property.
            _dataProperty = dataProperty;
        }


        /// <summary>
        /// Passes the value to the wrapped data property; DBNull is passed as null.
        /// </summary>
        protected void accumulate(object value)
        {
            // DBNull is turned into null, so wrapped properties only ever check for null.
            object result = _dataProperty.Process(value is DBNull ? null : value);
            if (result != null)
            {
                _value = result.ToString();
                return;
            }
            _value = null;
        }


        /// <summary>
        /// Merges the other partial's data property into the wrapped one.
        /// </summary>
        protected void merge(IDataProperty property)
        {
            // The value is refreshed with GetValue, not Terminate, because Terminate of
            // MaxProperty and MinProperty reverses their stored list in place.
            _dataProperty.Merge(property);
            object value = _dataProperty.GetValue();
            _value = value != null ? value.ToString() : null;
        }


        /// <summary>
        /// Finalizes the wrapped data property.
        /// </summary>
        /// <returns>aggregated value as a string</returns>
        protected object terminate()
        {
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
        /// <see cref="Microsoft.SqlServer.Server.IBinarySerialize.Read" />
        /// </summary>
        protected void read(BinaryReader r)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The layout is [string value, data property] and must match write.
            object[] state = (object[])formatter.Deserialize(r.BaseStream);
            _value = (string)state[0];
            _dataProperty = (IDataProperty)state[1];
        }


        /// <summary>
        /// <see cref="Microsoft.SqlServer.Server.IBinarySerialize.Write" />
        /// </summary>
        protected void write(BinaryWriter w)
        {
            // The element order must match read. The formatted state must fit into the aggregate's
            // MaxByteSize.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // one array, which may hold a null value
            formatter.Serialize(w.BaseStream, new object[] { _value, _dataProperty });
        }


        /// <summary>
        /// Gets the wrapped data property.
        /// </summary>
        public IDataProperty GetDataProperty()
        {
            return _dataProperty;
        }

    }

}

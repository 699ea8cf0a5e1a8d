using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// SQL CLR aggregate for the <see cref="UniquenessProperty" /> property.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.UserDefined, //use this serialization format
        MaxByteSize = 8000)]
    public class SQLUnderstandUniquenessProperty : BaseDataProperty, IBinarySerialize
    {
        /// <summary>
        /// Initialize the aggregate
        /// </summary>
        public void Init()
        {
            // A new property with empty counts on each Init.
            init(new UniquenessProperty());
        }


        /// <summary>
        /// <see cref="IDataProperty.Process(Object)" />
        /// </summary>
        /// <param name="value">this value will help us to determine uniqueness of the column</param>
        public void Accumulate(Object value)
        {
            accumulate(value);
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue" />
        /// </summary>
        public void Merge(SQLUnderstandUniquenessProperty property)
        {
            // Both inner counters are merged before the ratio is refreshed.
            merge(property.GetDataProperty());
        }


        /// <summary>
        /// Finalize the aggregate
        /// </summary>
        /// <returns>aggregated value</returns>
        public object Terminate()
        {
            // Returns the ratio as a string; 8 distinct among 10 non-null values gives 0.8.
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
            // The state holds every distinct value and must fit into 8000 bytes.
            write(w);
        }


    }

}

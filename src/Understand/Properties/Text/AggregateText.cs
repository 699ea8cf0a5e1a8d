/*
 * Defines SQL Server user-defined aggregates, each tied to one text property: blank count, counts
 * of shortest and longest texts, and shortest and longest length. SQL Server calls Init, then
 * Accumulate for each row, Merge to combine partial aggregates, and Terminate. Each method
 * forwards to the matching BaseDataProperty helper. Read and Write come from IBinarySerialize, and
 * their state must fit the declared 8000 bytes.
 */
using System;
using Microsoft.SqlServer.Server;
using System.IO;
using SolreNia.Understand.Properties;

namespace SolreNia.Understand.Properties.Text
{
    /// <summary>
    /// Aggregate over BlankCountProperty, giving the number of non-null values whose trimmed text
    /// is empty.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public class SQLUnderstandBlankCountProperty : BaseDataProperty, IBinarySerialize
    {
        public void Init()
        {
            // SQL Server calls Init before accumulating each group, so each group starts from a
            // new property.
            init(new BlankCountProperty());
        }
        public void Accumulate(Object value)
        {
            accumulate(value);
        }
        /// <summary>
        /// Receives another partial aggregate of the same type and merges in the property it holds.
        /// </summary>
        public void Merge(SQLUnderstandBlankCountProperty property)
        {
            merge(property.GetDataProperty());
        }
        public Object Terminate()
        {
            return terminate();
        }
        /// <summary>
        /// Read and Write are how SQL Server moves the aggregate state between calls, so both must
        /// stay symmetric.
        /// </summary>
        public void Read(BinaryReader r)
        {
            read(r);
        }
        public void Write(BinaryWriter w)
        {
            write(w);
        }
    }

    /// <summary>
    /// Aggregate over MinTextCountProperty, giving how many values share the shortest non-blank
    /// length.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public class SQLUnderstandMinTextCountProperty : BaseDataProperty, IBinarySerialize
    {
        public void Init()
        {
            init(new MinTextCountProperty());
        }
        public void Accumulate(Object value)
        {
            accumulate(value);
        }
        public void Merge(SQLUnderstandMinTextCountProperty property)
        {
            merge(property.GetDataProperty());
        }
        public Object Terminate()
        {
            return terminate();
        }
        public void Read(BinaryReader r)
        {
            read(r);
        }
        public void Write(BinaryWriter w)
        {
            write(w);
        }
    }

    /// <summary>
    /// Aggregate over MaxTextCountProperty, giving how many values share the longest length.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public class SQLUnderstandMaxTextCountProperty : BaseDataProperty, IBinarySerialize
    {
        public void Init()
        {
            init(new MaxTextCountProperty());
        }
        public void Accumulate(Object value)
        {
            accumulate(value);
        }
        public void Merge(SQLUnderstandMaxTextCountProperty property)
        {
            merge(property.GetDataProperty());
        }
        public Object Terminate()
        {
            return terminate();
        }
        public void Read(BinaryReader r)
        {
            read(r);
        }
        public void Write(BinaryWriter w)
        {
            write(w);
        }
    }

    /// <summary>
    /// Aggregate over MinTextLengthProperty, giving the shortest trimmed non-blank length, or 0
    /// when there is none.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public class SQLUnderstandMinTextLengthProperty : BaseDataProperty, IBinarySerialize
    {
        public void Init()
        {
            init(new MinTextLengthProperty());
        }
        public void Accumulate(Object value)
        {
            accumulate(value);
        }
        public void Merge(SQLUnderstandMinTextLengthProperty property)
        {
            merge(property.GetDataProperty());
        }
        public Object Terminate()
        {
            return terminate();
        }
        public void Read(BinaryReader r)
        {
            read(r);
        }
        public void Write(BinaryWriter w)
        {
            write(w);
        }
    }

    /// <summary>
    /// Aggregate over MaxTextLengthProperty, giving the longest trimmed length.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public class SQLUnderstandMaxTextLengthProperty : BaseDataProperty, IBinarySerialize
    {
        public void Init()
        {
            init(new MaxTextLengthProperty());
        }
        public void Accumulate(Object value)
        {
            accumulate(value);
        }
        public void Merge(SQLUnderstandMaxTextLengthProperty property)
        {
            merge(property.GetDataProperty());
        }
        public Object Terminate()
        {
            return terminate();
        }
        public void Read(BinaryReader r)
        {
            read(r);
        }
        public void Write(BinaryWriter w)
        {
            write(w);
        }
    }

}

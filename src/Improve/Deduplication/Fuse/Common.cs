/*
 * Exposes fusion strategies as SQL Server user-defined aggregates that collapse the rows of one
 * duplicate group into a single value. SQL Server drives each aggregate through Init, then
 * Accumulate for each row, Merge to combine parallel partials, and Terminate; because the format
 * is Format.UserDefined, it stores intermediate state through Write and Read. BaseFuse holds the
 * shared logic: it owns one IFuse strategy object and a string copy of that strategy's current
 * result, and it serializes both together. Each aggregate built on BaseFuse only picks its
 * strategy in Init and forwards every other call. SQLDeduplicationFuse is different: it reads the
 * strategy type from a prefix on its first input value.
 */
using System;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Runtime.Serialization.Formatters.Binary;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Common functions for the merge aggregation step.
    /// Fuses all rows that represent the same object into a single record based on conflict resolution strategies.
    /// </summary>
    public class BaseFuse
    {
        /// <summary>
        /// String form of the strategy's latest result, or null. It is kept next to the fuse so
        /// that both travel through write and read.
        /// </summary>
        private string _value;
        /// <summary>
        /// The strategy that holds the real aggregation state. It is set by init and replaced when
        /// state is read back.
        /// </summary>
        private IFuse _fuse;

        /// <summary>
        /// Init
        /// </summary>
        protected void init(IFuse dataProperty)
        {
            // Must run before accumulate, merge, terminate or write, since they all use this
            // field.
            _fuse = dataProperty;
        }

        /// <summary>
        /// Accumulate
        /// </summary>
        protected void accumulate(object value)
        {
           
            // DBNull from SQL becomes null, so every strategy sees one kind of missing value. The
            // returned object is the strategy's running result, which is cached as a string.
            object v = _fuse.Process(value is DBNull ? null : value);
            if (v != null)
            {
                _value = v.ToString();
                return;
            }
            _value = null;
        }

        /// <summary>
        /// Merge
        /// </summary>
        protected void merge(IFuse property)
        {
            // The other partial's fuse is combined into this one
            _fuse.Merge(property);
            // Merge itself returns nothing, so the combined result is read back from the strategy
            // afterwards.
            object v = _fuse.GetValue();
            _value = v != null ? v.ToString() : null;
        }

        /// <summary>
        /// Terminate
        /// </summary>
        protected object terminate()
        {
            // The output comes from the strategy's Terminate, not from the cached _value. It is
            // returned as a string, so numeric results reach SQL as their ToString text.
            object v = _fuse.Terminate();

            if (v != null)
                _value = v.ToString();
            else
                _value = null;
            // Returns the string form, or null when the strategy has no result.
            return _value;
        }

        /// <summary>
        /// Read
        /// </summary>
        protected void read(BinaryReader r)
        {
            // The value and the fuse are serialized together in one array, which may hold nulls.
            // Together they must fit within the 8000 byte MaxByteSize.
            BinaryFormatter b = new BinaryFormatter();
            // Reads the two-element array that write produces: index 0 is the cached string and
            // index 1 is the strategy. The strategy type must therefore be [Serializable], as the
            // fuse classes here are.
            object[] state = (object[])b.Deserialize(r.BaseStream);
            _value = (string)state[0];
            _fuse = (IFuse)state[1];
        }

        /// <summary>
        /// Write
        /// </summary>
        protected void write(BinaryWriter w)
        {
            BinaryFormatter b = new BinaryFormatter();
            // The order in this array fixes the layout that read expects, so changing one requires
            // changing the other.
            b.Serialize(w.BaseStream, new object[] { _value, _fuse });
        }

        /// <summary>
        /// Get the fusion
        /// </summary>
        /// <returns>the value</returns>
        public IFuse GetDataProperty()
        {
            // Used by the subclasses' Merge to hand the other partial's strategy to merge.
            return _fuse;
        }
    }

   
    /// <summary>
    /// Aggregate that joins the distinct non-null values of a group with " | ". Every method
    /// forwards to BaseFuse.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationConcat : BaseFuse, IBinarySerialize
    {
        
        /// <summary>
        /// SQL Server calls this at the start of each group and each partial. A fresh Concat drops
        /// any earlier state.
        /// </summary>
        public void Init()
        {
            init(new Concat());
        }
        
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        /// <summary>
        /// SQL Server passes the other partial aggregate here. Only its strategy is used; this
        /// side's cached string is recomputed from the merged strategy.
        /// </summary>
        public void Merge(SQLDeduplicationConcat property)
        {
            merge(property.GetDataProperty());
        }

        public object Terminate()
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
    /// Aggregate that yields the group's value only if all non-null values compare equal; otherwise
    /// it yields no value.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationDiscard : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new Discard());
        }
        
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        public void Merge(SQLDeduplicationDiscard property)
        {
            merge(property.GetDataProperty());
        }

        public object Terminate()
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
    /// Aggregate that keeps the first non-null value in the order the rows reach it.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationFirst : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new First());
        }
        
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        public void Merge(SQLDeduplicationFirst property)
        {
            merge(property.GetDataProperty());
        }


        public object Terminate()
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
    /// Aggregate whose strategy is named in the data itself. Every input is a string
    /// "{type|assembly[|values]}" followed by the actual value, and the first row decides the
    /// strategy for the whole group.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationFuse : IBinarySerialize
    {
        /// <summary>
        /// Holds the strategy's raw running result; only Terminate turns it into a string.
        /// </summary>
        private object _value;
        /// <summary>
        /// The braced prefix taken from the first row, e.g. "{A.B|Core}". Its length is cut from
        /// the front of every row.
        /// </summary>
        private string _property;
        private IFuse _fuse;

        /// <summary>
        /// State is created lazily on the first row, so Init leaves every field untouched.
        /// </summary>
        public void Init()
        {}

        public void Accumulate(object val)
        {
            // SQL NULL is rejected. A null must arrive as the text "{NULL}" after the prefix, as
            // the COALESCE in the message shows.
            if (val is DBNull)
                throw new ArgumentException("Fuse string is not correct: \nThe format is e.g.: {SolreNia.Understand.Properties.DataTypeRecognised|Core}+COALESCE(AttributName, '{NULL}'");
            string value = val.ToString();
            if (_property == null)
            {
                // Only the first row is parsed, and it must start with '{' and contain '}'.
                if (value.IndexOf('}') < 0 || value[0] != '{')
                    throw new ArgumentException("Fuse string is not correct: " + value + "\nThe format is e.g.: {SolreNia.Understand.Properties.DataTypeRecognised|Core}");
                // For "{A.B|Core}hello", inVal is "A.B|Core" and _property becomes "{A.B|Core}".
                string inVal = value.Substring(1, value.IndexOf('}') - 1);
                _property = "{" + inVal + "}";
                // Empty parts are dropped, so "A.B||Core" still yields two parts. Two parts give
                // the type and the assembly; a third part carries values for the strategy.
                string[] values = inVal.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length < 2 || values.Length > 3)
                    throw new ArgumentException("Fuse string is not correct: " + inVal + "\nThe format is e.g.: {SolreNia.Understand.Properties.DataTypeRecognised|Core}");
                string type = values[0];
                string version = values[1];
                string vals = "";
                if (values.Length == 3)
                    vals = values[2];
                // A bare assembly name such as "Core" is expanded to a full name with version
                // 0.0.0.0. A name that already contains a comma is used as given.
                if (version.IndexOf(',') == -1)
                    version += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

                // The instance comes from Compiler.CreateInstanceExtern and must implement IFuse,
                // or the cast throws.
                _fuse = (IFuse)Compiler.CreateInstanceExtern(type, vals, version);
            }
            // Only the prefix length is removed; later rows are not checked for the same prefix,
            // so each must begin with one of equal length. With "{A.B|Core}hello" this leaves
            // "hello".
            value = value.Remove(0, _property.Length);
            // The literal "{NULL}" stands for a missing value and becomes null, which the
            // strategies skip.
            if (value == "{NULL}")
                value = null;
                       
            _value = _fuse.Process(value);
        }
        
        public void Merge(SQLDeduplicationFuse property)
        {
            // The other partial's fuse is combined into this one; a partial without rows has none.
            if (property._fuse == null)
                return;
            // A partial that had no rows of its own adopts the other partial's prefix and strategy
            // instead of merging into them.
            if (_fuse == null)
            {
                _property = property._property;
                _fuse = property._fuse;
            }
            else
                _fuse.Merge(property._fuse);
            // The cached raw result is refreshed from the merged strategy.
            _value = _fuse.GetValue();
        }
       
        public object Terminate()
        {
            // Without rows there is no fuse and no value
            if (_fuse == null)
                return null;
            object v = _fuse.Terminate();

            if (v != null)
                _value = v.ToString();
            else
                _value = null;
            return _value;
        }

        public void Read(BinaryReader r)
        {
            // The fields are read from the one array that Write serializes: value, property, fuse.
            BinaryFormatter b = new BinaryFormatter();
            object[] state = (object[])b.Deserialize(r.BaseStream);
            // Same array order as Write uses: value, prefix, strategy.
            _value = state[0];
            _property = (string)state[1];
            _fuse = (IFuse)state[2];
        }

        public void Write(BinaryWriter w)
        {
            BinaryFormatter b = new BinaryFormatter();
            b.Serialize(w.BaseStream, new object[] { _value, _property, _fuse });
        }

        
    }

    /// <summary>
    /// Aggregate that keeps the last non-null value it saw.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationLast : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new Last());
        }
        
        public void Accumulate(object value)
        {
            accumulate(value);
        }

        public void Merge(SQLDeduplicationLast property)
        {
            merge(property.GetDataProperty());
        }

        public object Terminate()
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
    /// Aggregate that returns the most frequent value, compared by its string form.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationMaxFrequency : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new MaxFrequency());
        }
        
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        public void Merge(SQLDeduplicationMaxFrequency property)
        {
            merge(property.GetDataProperty());
        }


        public object Terminate()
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
    /// Aggregate that returns the largest non-null value, compared through IComparable.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationMax : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new Max());
        }
       
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        public void Merge(SQLDeduplicationMax property)
        {
            merge(property.GetDataProperty());
        }


        public object Terminate()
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
    /// Aggregate that returns the smallest non-null value, compared through IComparable.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationMin : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new Min());
        }
       
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        public void Merge(SQLDeduplicationMin property)
        {
            merge(property.GetDataProperty());
        }


        public object Terminate()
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

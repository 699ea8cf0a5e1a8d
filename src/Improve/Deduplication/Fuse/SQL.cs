/*
 * Exposes the two text-length strategies, longest and shortest, as SQL Server aggregates. They are
 * wired exactly like the other BaseFuse aggregates: Init picks the strategy and every other method
 * forwards to the shared logic.
 */
using Microsoft.SqlServer.Server;
using System.IO;

namespace SolreNia.Improve.Deduplication.Fuse
{
    /// <summary>
    /// Aggregate that returns the longest non-empty text of a group.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationLongestText : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new LongestText());
        }
       
        public void Accumulate(object value)
        {
            accumulate(value);
        }
       
        /// <summary>
        /// Hands the other partial's LongestText to BaseFuse, where Text.Merge replays that
        /// partial's shortest and longest texts into this one.
        /// </summary>
        public void Merge(SQLDeduplicationLongestText property)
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
    /// Aggregate that returns the shortest non-empty text of a group.
    /// </summary>
    [SqlUserDefinedAggregate
        (
        Format.UserDefined,
        MaxByteSize = 8000
        )]
    public class SQLDeduplicationShortestText : BaseFuse, IBinarySerialize
    {
       
        public void Init()
        {
            init(new ShortestText());
        }
       
        public void Accumulate(object value)
        {
            accumulate(value);
        }
        
        public void Merge(SQLDeduplicationShortestText property)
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

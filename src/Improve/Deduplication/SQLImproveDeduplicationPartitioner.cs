/*
 * Exposes partitioner management as SQL Server CLR procedures and a function: one creates a
 * partitioner of a named type, builds it and optionally stores it in the repository; the others
 * load a stored partitioner to delete or describe it. Messages go back through SqlContext.Pipe
 * when running inside the server.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using SolreNia.Repository;

namespace SolreNia.Improve.Deduplication
{
    public class SQLImproveDeduplicationPartitioner
    {
        [SqlProcedure]
        public static void DeduplicationBuildPartitioner(string table, string matchKey, string fields, string where, string partitionerName, string type, string assemblyString, string namedParameters)
        {
            // A bare assembly name gets version, neutral culture and null public key token
            // appended to form a full name; a name already containing a comma is used as given.
            if (assemblyString.IndexOf(',') == -1)
            {
                assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
            }

            // These four values are the constructor arguments, matching the (table, matchKey,
            // fields, where) constructors of the partitioners.
            object[] parameters = { table, matchKey, fields, where };
            IPartitioner partitioner = (IPartitioner)Compiler.CreateInstanceExtern(type, namedParameters, assemblyString, parameters);
            // Build runs before saving so the stored object holds its built state; with no name
            // the partitioner is built but not kept.
            partitioner.Build();

            if (!String.IsNullOrEmpty(partitionerName))
                DeduplicationRepository.Update(partitionerName, partitioner, "Partitioner");

            send(partitioner.ToString());

        }

        [SqlProcedure]
        public static void DeduplicationDeletePartitioner(string partitionerName)
        {
            if (string.IsNullOrEmpty(partitionerName))
            {
                throw new ArgumentException("Partitioner name is null or empty");
            }

            IPartitioner p = (IPartitioner)DeduplicationRepository.Read(partitionerName, "Partitioner");
            if (p == null)
                throw new ArgumentException("Partitioner with partitioner name '" + partitionerName + "' not found");

            // The partitioner cleans up its own data before its repository entry is removed.
            p.Delete();

            int r = DeduplicationRepository.Delete(partitionerName, "Partitioner");
            if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                Microsoft.SqlServer.Server.SqlContext.Pipe.Send(string.Format("({0} record(s) affected)", r));
        }

        [SqlFunction(DataAccess = DataAccessKind.Read, IsDeterministic = false)]
        public static string DeduplicationInfoPartitioner(string partitionerName)
        {
            if (string.IsNullOrEmpty(partitionerName))
                throw new ArgumentException("Partitioner name is null or empty");

            IPartitioner p = (IPartitioner)DeduplicationRepository.Read(partitionerName, "Partitioner");
            if (p == null)
                throw new ArgumentException("Partitioner with partitioner name '" + partitionerName + "' not found");
            
            return "Partitioner: " + partitionerName + "\n\n" + p.ToString();
        }

        /// <summary>
        /// SqlPipe.Send accepts messages up to 4000 characters, so text is sent in chunks, e.g.
        /// 9000 characters go as 4000, 4000 and 1000; outside SQL Server nothing is sent.
        /// </summary>
        private static void send(string text)
        {
            if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
            {
                const int maxLength = 4000;
                int pos = 0;
                while (pos < text.Length)
                {
                    int length = Math.Min(maxLength, text.Length - pos);
                    Microsoft.SqlServer.Server.SqlContext.Pipe.Send(text.Substring(pos, length));
                    pos += length;
                }
            }
        }
    }
}

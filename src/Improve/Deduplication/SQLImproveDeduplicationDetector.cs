/*
 * SQL Server procedures and a function that create, delete and describe detectors stored in the
 * deduplication repository under the category "Detector".
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Improve.Deduplication
{
  public class SQLImproveDeduplicationDetector
  {
    #region Builder

    // Builder
    [SqlProcedure]
    public static void DeduplicationBuildDetector(string detectorName, string type, string assemblyString, string namedParameters)
    {
      if (assemblyString.IndexOf(',') == -1)
        assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

      IDetector det = (IDetector)Compiler.CreateInstanceExtern(type, namedParameters, assemblyString);
      // With an empty name the detector is built and described but not stored.
      if (!String.IsNullOrEmpty(detectorName))
        Repository.DeduplicationRepository.Update(detectorName, det, "Detector");
      if (SqlContext.IsAvailable)
        send(det.ToString());
    }

    [SqlProcedure]
    public static void DeduplicationDeleteDetector(String detectorName)
    {
      if (String.IsNullOrEmpty(detectorName))
        throw new ArgumentException("Detector name is null or empty");
      int affected = Repository.DeduplicationRepository.Delete(detectorName, "Detector");
      if (SqlContext.IsAvailable)
        SqlContext.Pipe.Send(String.Format("({0} record(s) affected)", affected));
    }

    [SqlFunction(DataAccess = DataAccessKind.Read, IsDeterministic = false)]
    public static string DeduplicationInfoDetector(String detectorName)
    {
      if (String.IsNullOrEmpty(detectorName))
        throw new ArgumentException("Detector name is null or empty");
      IDetector det = (IDetector)Repository.DeduplicationRepository.Read(detectorName, "Detector");
      // A missing detector raises an error instead of returning null to the caller.
      if (det == null)
        throw new ArgumentException("Detector with detector name '" + detectorName + "' not found");
      return "Detector: "+detectorName+"\n\n"+det.ToString();
    }
    #endregion
    
    #region Tools
    /// <summary>
    /// Send a text to the server, in smaller chunks if necessary
    /// </summary>
    /// <param name="text">Text to be send</param>
    static void send(string text)
    {
      int n = 0;
      while (n < text.Length)
      {
        // Pieces are at most 4000 characters, so a 9000-character text goes out as 4000, 4000 and
        // 1000.
        int localLength = Math.Min(4000, text.Length - n);
        SqlContext.Pipe.Send(text.Substring(n, localLength));
        n += localLength;
      }
    }
    #endregion
  }
}

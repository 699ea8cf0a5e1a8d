/*
 * Runs one deduplication pass: a partitioner supplies candidate records and a detector decides
 * which of them are duplicates. Match-key detectors group the whole partitioner in one call.
 * Pairwise detectors get each candidate pair with the first column held back as the record
 * identifier, and the pairs they find are then written as transitive groups. Counts and durations
 * go to the SQL pipe inside SQL Server and to the console elsewhere, and for incremental runs the
 * table is set on the partitioner first and cleared to null at the end.
 */
using System;
using System.Collections.Generic;
using SolreNia.Data;

namespace SolreNia.Improve.Deduplication
{
  public class Deduplicator
  {
    public static void DeduplicateIncremental(string tableIncremental, string partitionerName, string detectorName, string comparators)
    {
      SQLImproveDeduplication.DeduplicateIncremental(tableIncremental, partitionerName, detectorName, comparators);
    }

    public static void DeDuplicate(string tableIncremental, IPartitioner partitioner, IDetector detector, IMatching[] comparators)
    {
      if (partitioner == null)
        throw new ArgumentException("No partitioner defined");
      if (detector == null)
        throw new ArgumentException("No detector defined");

      Duplicate(tableIncremental, partitioner, detector, comparators);
    }
    static void Duplicate(string tableIncremental, IPartitioner partitioner, IDetector detector, IMatching[] comparators)
    {
      // Each GeoDistanceMatching comparator triggers Repository.Geo.CacheAll before any pair is
      // compared.
      if(comparators != null)
        foreach(IMatching comp in comparators)
          if(comp is SolreNia.Distance.Matching.GeoDistanceMatching)
            Repository.Geo.CacheAll();
        

      // A null or empty table means a full run; otherwise the table is set before Build, and the
      // partitioner must report IsIncremental.
      if (!String.IsNullOrEmpty(tableIncremental))
      {
        partitioner.TableIncremental = tableIncremental;
        if (!partitioner.IsIncremental)
          throw new ArgumentException("The partitioner does'nt support incrementual duplicate recognition");
        partitioner.Build();
      }
      partitioner.ClearGroups();
      int count = 0;
      int comparisons = 0;
      int duplicates = 0;
      string report = "";
      DateTime duration = DateTime.Now;

      if (detector is IMatchKeyDetector)
      {
        duplicates = ((IMatchKeyDetector)detector).DuplicateCheck(partitioner);
        report = String.Format("\n{0} duplicates detected.\nDuration: {1}\n\n", duplicates, DateTime.Now - duration);
        report += partitioner.ToString() + "\n";
        report += detector.ToString();

        if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
          Microsoft.SqlServer.Server.SqlContext.Pipe.Send(report);
        else
          Console.WriteLine(report);
        // Cleared here because the early return skips the reset at the end of the method.
        partitioner.TableIncremental = null;
        return;
      }
      else
      {
        if (partitioner.Fields == null)
          throw new ArgumentException("Fields not passed to the partitioner");

        List<string> duplicatePairs = new List<string>();
        // Pairs where either row is null are skipped and not counted.
        foreach (Row[] rows in partitioner.NextPair())
        {
          if (rows[0] != null && rows[1] != null)
          {
            count++;
            string id1 = rows[0].Values[0].ToString();
            string id2 = rows[1].Values[0].ToString();
            // A recorded pair is checked in both orders, so with ids 7 and 9 both "7|9" and "9|7"
            // are skipped.
            if (!duplicatePairs.Contains(id1 + "|" + id2) && !duplicatePairs.Contains(id2 + "|" + id1))
            {
              // The array is created once at the first pair and then reused. BaseDetector fills
              // its null slots in place, so later pairs see the filled array. A row of four values
              // gives three compared values and needs three comparators.
              if (comparators == null)
                comparators = new IMatching[rows[0].Values.Length-1];
              if (rows[0].Values.Length-1 != comparators.Length)
                throw new ArgumentException("Count of comparators is not equal count of columns");
              object[] values1 = new object[rows[0].Values.Length-1];
              object[] values2 = new object[rows[1].Values.Length-1];
              for (int i = 0; i < values1.Length; i++)
              {
                values1[i] = rows[0].Values[i+1];
                values2[i] = rows[1].Values[i+1];
              }
              comparisons++;
              string res = ((IDuplicateDetector)detector).DuplicateCheck(values1, values2, comparators);
              if (res != null)
              {
                duplicates++;
                if (detector.Trace)
                {
                  string message = String.Format("{0}. Duplicate: {1} - {2} ({3})\n", duplicates, id1, id2, res);
                  if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                    Microsoft.SqlServer.Server.SqlContext.Pipe.Send(message);
                  else
                    Console.WriteLine(message);
                }
                duplicatePairs.Add(id1 + "|" + id2);
              }
            }
          }
        }
        // Group
        int groups = BasePartitioner.WriteTransitive(partitioner, duplicatePairs, false);
        // count holds every pair with two rows, comparisons only those not already recorded as
        // duplicates.
        report = String.Format("\n{0} duplicates in {1} groups detected.\n{2} record pairs compared and {3} record pairs are effectively compared.\nDuration: {4}\n\n", 
          duplicates, groups, count, comparisons, DateTime.Now - duration);
        report += partitioner.ToString()+"\n";
        report += detector.ToString();

        if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
          Microsoft.SqlServer.Server.SqlContext.Pipe.Send(report);
        else
          Console.WriteLine(report);
      }
      partitioner.TableIncremental = null;
    }
  }
}

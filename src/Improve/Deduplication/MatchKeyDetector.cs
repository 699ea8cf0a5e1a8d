/*
 * Groups a whole partitioner at once rather than scoring pairs. A token-based partitioner is
 * grouped by comparing its multiple match keys with TokenComparator against Threshold; any other
 * partitioner is grouped by equal match keys. The count of duplicates found is returned.
 */
using System;
using SolreNia.Data;
using SolreNia.Text.Tokenizer;
using SolreNia.Text.Matching;


namespace SolreNia.Improve.Deduplication
{
  [Serializable]
  public class MatchKeyDetector: IMatchKeyDetector, IDetector
  {
    /// <summary>
    /// The comparator, threshold and trace flag are passed on only in the token branch; equal-key
    /// grouping uses none of them.
    /// </summary>
    private ITokenMatching _tokenComparator = new JaccardApproximateMatching();
    private double _threshold = 0.8;
    private bool _trace = false;

    public double Threshold
    {
      get { return _threshold; }
      set { _threshold = value; }
    }

    public ITokenMatching TokenComparator
    {
      get { return _tokenComparator; }
      set { _tokenComparator = value; }
    }
    public bool Trace 
    { 
      get{return _trace;}
      set {_trace = value;}
    }
    public int DuplicateCheck(IPartitioner partitioner)
    {
      int duplicates = 0;
      // Two kind of partitioner
      // Multiple Tokenizer (memory consuming and therefore slower)
      if (partitioner is ITokenizerPartitioner)
        duplicates = BasePartitioner.WriteGroupByMultipleMatchKey(((ITokenizerPartitioner)partitioner), Threshold, TokenComparator, Trace);
      // Match key equal
      else
        duplicates = BasePartitioner.WriteGroupByMatchKey(partitioner);
      return duplicates;
    }
    public override string ToString()
    {
      string sResult = "DuplicateDetector: " + base.ToString();
      if (_tokenComparator != null)
        sResult += "\nTokenComparator: " + _tokenComparator.ToString();
      sResult += "\nThreshold = " + _threshold.ToString();
      sResult += "\nTrace = " + _trace.ToString();
      return sResult;
    }
  }
}

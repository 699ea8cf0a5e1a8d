/*
 * Shared base for pairwise detectors: it holds a default comparator, a threshold and a trace flag.
 * Its public DuplicateCheck completes the per-column comparator array, then passes both value
 * arrays to the subclass's DoDuplicateCheck, which returns a description when the pair counts as a
 * duplicate and null otherwise.
 */
using System;
using SolreNia.Text.Tokenizer;
using SolreNia.Text.Matching;
namespace SolreNia.Improve.Deduplication
{
  [Serializable]
  public abstract class BaseDetector : IDuplicateDetector,IDetector
  {
    IMatching _genericComparator = new JaroApproximateMatching();
    private double _threshold = 0.8;
    private bool _trace = false;

    public double Threshold
    {
      get { return _threshold; }
      set { _threshold = value; }
    }

    public IMatching GenericComparator
    {
      get { return _genericComparator; }
      set { _genericComparator = value; }
    }

    public bool Trace 
    { 
      get{return _trace;}
      set {_trace = value;}
    }

    // Recursive duplicate check
    public string DuplicateCheck(object[] values1, object[] values2, IMatching[] comparators)
    {
      // A null array is sized from values1, so values2 is expected to have the same length. Null
      // slots are then filled in place with GenericComparator, which also changes the caller's
      // array.
      if (comparators == null)
        comparators = new IMatching[values1.Length];
      if (GenericComparator != null)
      {
        for(int i = 0;i<comparators.Length;i++)
          if(comparators[i] == null)
            comparators[i] = GenericComparator;
      }
      return DoDuplicateCheck(values1,values2,comparators);
    }

    protected abstract string DoDuplicateCheck(object[] values1, object[] values2, IMatching[] comparators);

    public override string ToString()
		{
			string sResult = "DuplicateDetector: " + base.ToString();
			if(_genericComparator != null)
				sResult += "\nGenericComparator: " + _genericComparator.ToString();
      sResult += "\nThreshold = " + _threshold.ToString();
      sResult += "\nTrace = " + _trace.ToString();
			return sResult;
		}

  }
}

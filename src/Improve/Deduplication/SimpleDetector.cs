/*
 * Marks a pair as duplicate when the average of its per-column similarity scores reaches
 * Threshold. Values are compared either position by position or each value of the first record
 * against every value of the second.
 */
using System;
using SolreNia.Text.Tokenizer;
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
  [Serializable]
  public class SimpleDetector : BaseDetector
  {
    private bool _compareAmongEachOther;

    public bool CompareAmongEachOther
    {
      get { return _compareAmongEachOther; }
      set { _compareAmongEachOther = value; }
    }
    protected override string DoDuplicateCheck(object[] values1,object[] values2, IMatching[] comparators)
    {
      double similaritySum = 0;
      // both have no values an can be skipped
      if (values1.Length == 0)
        return null;

      // CompareAmongEachOther:
      // Compare all strings in array1 to all strings in Array2
      double dResult;
      if (_compareAmongEachOther)
      {
        int field = 0;
        foreach (object o1 in values1)
        {
          // The comparator follows the position in values1, and the best score against any value
          // of values2 is kept, so ("A","B") against ("B","A") scores 1 for both.
          IMatching comp = comparators[field++];
          double dLocalResult = double.MinValue;
          foreach (object o2 in values2)
          {
            string sString1 = o1 == null ? null : o1.ToString().Trim();
            string sString2 = o2 == null ? null : o2.ToString().Trim();
            dLocalResult = Math.Max(dLocalResult, compare(sString1, sString2,comp));
          }
          similaritySum += dLocalResult;
        }
      }
      // Element by Element
      else
      {
        // values2 is indexed by the positions of values1, so it must be at least as long.
        for (int field = 0; field < values1.Length; field++)
        {
          string sString1 = values1[field] == null ? null : values1[field].ToString().Trim();
          string sString2 = values2[field] == null ? null : values2[field].ToString().Trim();
          similaritySum += compare(sString1,sString2,comparators[field]);
        }
      }
      // Dividing by values1.Length is safe because empty input returned null earlier. Scores of
      // 1.0, 0.6 and 0.8 give 2.4 / 3 = 0.8, which passes the default 0.8 threshold.
      dResult = similaritySum / values1.Length;
      if(dResult >= Threshold)
        return String.Format("Similarity = {0}, Sum = {1}",dResult,similaritySum);
      return null;
    }

    public override string ToString()
    {
        string sResult = base.ToString();
        return sResult + "\nCompareAmongEachOther = " + _compareAmongEachOther.ToString();
    }

    private double compare(string value1, string value2, IMatching comparator)
    {
      if (comparator == null)
        comparator = this.GenericComparator;
      return comparator.Match(value1,value2);
    }
  }
}

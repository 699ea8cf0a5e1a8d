/*
 * Scores two numeric strings by their relative difference, returning 1 minus that difference, or 0
 * when either string fails to convert.
 */
using System;

namespace SolreNia.Number.Matching
{
    [Serializable]
    public class EuclidianDistanceMatching : BaseNumberMatching
    {
        protected override double DoMatch(string text1, string text2)
        {
            try
            {
                decimal v1 = Convert.ToDecimal(text1);
                decimal v2 = Convert.ToDecimal(text2);

                // For 80 and 100, the difference is |80-100| / 100 = 0.2, giving a score of 0.8.
                // Equal values skip the division, which covers both being zero.
                decimal diff = v1 == v2 ? 0 : Math.Abs(v1-v2) / Math.Max(Math.Abs(v1), Math.Abs(v2));

                return 1 - (double)diff;
            }
            catch (Exception)
            {
            }
            return 0;
        }
    }
}

/*
 * Extends IDetector with a Threshold, a GenericComparator and a DuplicateCheck over two value
 * arrays that returns a string.
 */
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
		public interface IDuplicateDetector
		:	IDetector
		{
			double			Threshold				{get; set;}

			string			DuplicateCheck( object[] values1, object[] values2, IMatching[] comparators );
			IMatching		GenericComparator		{get;set;}		
		}
}

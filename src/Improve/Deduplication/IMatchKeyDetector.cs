/*
 * Extends IDetector with a Threshold, a TokenComparator and a DuplicateCheck that takes an
 * IPartitioner and returns an int.
 */
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
			public interface IMatchKeyDetector
			:	IDetector
			{
				double				Threshold				{get; set;}

				int				DuplicateCheck( IPartitioner partitioner );

				ITokenMatching	TokenComparator			{get; set;}
			}
}

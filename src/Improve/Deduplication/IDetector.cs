/*
 * Declares the base detector contract, which exposes only a settable Trace flag.
 */
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
		public interface IDetector
		{
			bool				Trace					{get; set;}
		}
}

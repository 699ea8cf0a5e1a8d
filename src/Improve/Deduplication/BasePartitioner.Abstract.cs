using System.Collections.Generic;
using SolreNia.Data;

namespace SolreNia.Improve.Deduplication
{
	public abstract partial class BasePartitioner
	{
		/// <summary>
		/// Create the partitions of the concrete partitioner
		/// </summary>
		protected abstract void DoBuild();

		/// <summary>
		/// Returns the record pairs of the partitions to be compared
		/// </summary>
		protected abstract IEnumerable<Row[]> DoNextPair();
	}
}

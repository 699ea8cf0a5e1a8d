namespace SolreNia.Improve.Deduplication
{
	/// <summary>
	/// Partitioner that compares the records of a partition pairwise
	/// </summary>
	public interface IDataPartitioner
	:	IPartitioner
	{
	}
}

namespace SolreNia.Improve.Deduplication
{
	/// <summary>
	/// Partitioner that builds several match keys for every record
	/// </summary>
	public interface ITokenizerPartitioner
	:	IPartitioner
	{
	}
}

namespace SolreNia.Text.Matching
{
	/// <summary>
	/// Interface to match relation between two texts
	/// </summary>
	public interface ITextMatching
	:	IMatching
	{
	}
}

namespace SolreNia.Number.Matching
{
	/// <summary>
	/// Interface to match relation between two numbers
	/// </summary>
	public interface INumberMatching
	:	IMatching
	{
	}
}

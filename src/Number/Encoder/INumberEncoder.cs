namespace SolreNia.Number.Encoder
{
	/// <summary>
	/// Encoder for numbers
	/// </summary>
	public interface INumberEncoder
	:	IEncoder
	{
	}
}

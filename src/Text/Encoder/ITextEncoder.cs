namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Encoder for texts
	/// </summary>
	public interface ITextEncoder
	:	IEncoder
	{
	}
}

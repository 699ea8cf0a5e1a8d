namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Encoder that builds a hash key of a text
	/// </summary>
	public interface IHashEncoder
	:	ITextEncoder
	{
	}
}

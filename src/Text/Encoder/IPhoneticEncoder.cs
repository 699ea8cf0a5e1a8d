namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Encoder that builds a phonetic code of a text
	/// </summary>
	public interface IPhoneticEncoder
	:	ITextEncoder
	{
	}
}

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Encoder that builds a pattern of a text
	/// </summary>
	public interface IPatternEncoder
	:	ITextEncoder
	{
	}
}

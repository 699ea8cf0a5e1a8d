/*
 * Checks the phonetic encoders through the static SQLTextEncoder functions, which return SQL
 * string values read through Value, and once through a DoubleMetaphonePhoneticEncoder instance. On
 * that instance, Encode returns the primary code and AlternateCode is read afterwards for the
 * second code. The first test compares fixed codes and a NULL input; the second covers letter
 * sequences and inputs that reduce to an empty code.
 */
using SolreNia.Text.Encoder;
using Xunit;

namespace Core.Tests
{
	public class PhoneticTests
	{
		// J1: values from the algorithms' published descriptions
		[Fact]
		public void PhoneticCodes()
		{
			Assert.Equal( "R163", SQLTextEncoder.PhoneticSoundex( "Robert" ).Value );
			Assert.Equal( "R163", SQLTextEncoder.PhoneticSoundex( "Rupert" ).Value );
			Assert.Equal( "P236", SQLTextEncoder.PhoneticSoundex( "Pfister" ).Value );
			Assert.Equal( "657", SQLTextEncoder.PhoneticCologne( "Müller" ).Value );
			Assert.Equal( "3412", SQLTextEncoder.PhoneticCologne( "Wikipedia" ).Value );
			Assert.Equal( "SM0", SQLTextEncoder.PhoneticDoubleMetaphone( "Smith" ).Value );
			Assert.Equal( "XMT", SQLTextEncoder.PhoneticDoubleMetaphone( "Schmidt" ).Value );
			Assert.Equal( "KMST", SQLTextEncoder.PhoneticDoubleMetaphone( "Chemistry" ).Value );
			// A null input gives a SQL NULL result, not an empty code.
			Assert.True( SQLTextEncoder.PhoneticSoundex( null ).IsNull );
		}

		// letters after X and after an initial C are coded, sequences with H and vowels are read before they are dropped
		[Fact]
		public void LettersInSequences()
		{
			Assert.Equal( "4837", SQLTextEncoder.PhoneticCologne( "Xaver" ).Value );
			Assert.Equal( "452", SQLTextEncoder.PhoneticCologne( "Claudia" ).Value );
			Assert.Equal( "06311000000000", SQLTextEncoder.PhoneticIBMAlphaSearch( "Schmidt" ).Value );
			DoubleMetaphonePhoneticEncoder metaphone = new DoubleMetaphonePhoneticEncoder();
			Assert.Equal( "KPRL", metaphone.Encode( "Cabrillo" ) );
			Assert.Equal( "KPR", metaphone.AlternateCode );
			// Inputs whose letters are all dropped give an empty string rather than SQL NULL, so
			// Value can be read without throwing.
			Assert.Equal( "", SQLTextEncoder.PhoneticNysiis( "SS" ).Value );
			Assert.Equal( "", SQLTextEncoder.PhoneticPhonex( "H" ).Value );
		}
	}
}

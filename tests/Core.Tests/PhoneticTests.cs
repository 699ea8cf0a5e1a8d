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
			Assert.True( SQLTextEncoder.PhoneticSoundex( null ).IsNull );
		}
	}
}

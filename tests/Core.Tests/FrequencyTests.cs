using SolreNia;
using SolreNia.Repository;
using Xunit;

namespace Core.Tests
{
	[Collection( "Database" )]
	public class FrequencyTests
	{
		// J15: value frequencies in a user table, and a frq table built through q.Text.TokenizerGenericFrequency
		[Fact]
		public void ValueFrequencies()
		{
			Database.Sql( "CREATE TABLE FrqCustomer (Name NVARCHAR(100), City NVARCHAR(100));" +
				"INSERT INTO FrqCustomer VALUES ('Hans Meier', 'Berlin'), ('Hans Müller', 'Berlin'), ('Eva Meier', 'Potsdam'), ('Eva Meier', NULL)" );
			Assert.Equal( 2.0 / 3, SQLTools.RelativeFrequency( "FrqCustomer", "City", "'Berlin'" ), 10 );
			// the values go as parameters, the names as names, also with a blank in them
			Database.Sql( "CREATE TABLE [Frq Order] ([Order Status] NVARCHAR(20), Amount INT); INSERT INTO [Frq Order] VALUES ('new', 1), ('it''s new', 2), ('old', 3)" );
			Assert.Equal( 2.0 / 3, SQLTools.RelativeFrequency( "Frq Order", "Order Status", "'new', N'it''s new'" ), 10 );
			Assert.Equal( 2.0 / 3, SQLTools.RelativeFrequency( "Frq Order", "Amount", "1, 3" ), 10 );
			SQLTools.BuildFrequencyTable( "Order Status", "[Frq Order]", "[Order Status]", null, false, false );
			Assert.Equal( 3, Database.Sql( "SELECT COUNT(*) FROM q.Repository.[frqOrder Status]" ).Rows[0][0] );

			SQLTools.BuildFrequencyTable( "Words", "FrqCustomer", "Name", null, false, true );
			FrequencyDistributionRepository words = new FrequencyDistributionRepository( "Words" );
			Assert.Equal( 4, words.Count );
			Assert.Equal( 3.0 / 8, words["Meier"], 10 );
			Assert.Equal( 1.0 / 8, words.Min, 10 );

			// distinct rows of two fields, whole values, rebuilt over the old table
			SQLTools.BuildFrequencyTable( "Words", "FrqCustomer", "Name, City", "City IS NOT NULL", true, false );
			words = new FrequencyDistributionRepository( "Words" );
			Assert.Equal( 2.0 / 6, words["Berlin"], 10 );
			Assert.Equal( 1.0 / 6, words["Eva Meier"], 10 );
			Assert.Equal( 0, words["Meier"] );
			// a condition with a text in it
			SQLTools.BuildFrequencyTable( "Berlin", "FrqCustomer", "Name", "City = 'Berlin'", false, false );
			Assert.Equal( 0.5, new FrequencyDistributionRepository( "Berlin" )["Hans Meier"], 10 );
		}
	}
}

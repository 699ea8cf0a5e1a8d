/*
 * Checks the deduplication procedures end to end against the database fixture that the whole
 * "Database" collection shares. Each test creates its own tables, builds named partitioners and
 * detectors over them, and runs a full or an incremental deduplication. It then reads back the
 * [q.Group] column that the run writes into the source table. Persons fills a five-row table with
 * two near-duplicate pairs and one single row, and Groups returns one group per row in name order,
 * so AssertKnownDuplicates can check fixed positions. Table, partitioner and detector names differ
 * per test because every test in the collection works in the same database.
 */
using System;
using System.Data;
using System.Linq;
using SolreNia.Improve.Deduplication;
using Xunit;

namespace Core.Tests
{
	/// <summary>Known duplicates, in the order of the names: Eva Schultz ~ Eva Schulz, Hans Meier ~ Hans Meyer; Otto Lang has none</summary>
	[Collection( "Database" )]
	public class DeduplicationTests
	{
		/// <summary>
		/// Namespace prefix, ending in a dot, that turns the short type names below into the full
		/// type names the build procedures take.
		/// </summary>
		const string Ns = "SolreNia.Improve.Deduplication.";
		/// <summary>
		/// Run loops over both arrays, so a type added here joins every partitioner and detector
		/// combination.
		/// </summary>
		static readonly string[] Partitioners = { "BlockingPartitioner", "WindowingPartitioner", "TokenizerPartitioner", "CanopyPartitioner" };
		static readonly string[] Detectors = { "SimpleDetector", "FellegiSunterDetector", "MatchKeyDetector", "TFIDFDetector", "SoftTFIDFDetector" };

		/// <summary>
		/// CREATE TABLE fails on an existing name, so each caller passes a table name of its own.
		/// </summary>
		static void Persons( string table )
		{
			Database.Sql( "CREATE TABLE " + table + " (Name NVARCHAR(100), City NVARCHAR(100));" +
				"INSERT INTO " + table + " VALUES ('Hans Meier', 'Berlin'), ('Hans Meyer', 'Berlin'), ('Eva Schulz', 'Potsdam'), ('Eva Schultz', 'Potsdam'), ('Otto Lang', 'Bonn')" );
		}

		static string[] Groups( string table )
		{
			// Sorting by Name fixes the positions: the two Potsdam rows come first (Schultz before
			// Schulz, as t sorts before z), then the two Berlin rows, then the Bonn row; a null
			// means the row joined no group.
			return Database.Sql( "SELECT [q.Group] FROM " + table + " ORDER BY Name" ).Rows.Cast<DataRow>().Select( r => r[0] as string ).ToArray();
		}

		static void AssertKnownDuplicates( string[] g, string what )
		{
			// Holds when rows 0 and 1 share one group, rows 2 and 3 share another, the two groups
			// differ and the last row has none; the message lists all five values.
			Assert.True( g[0] != null && g[0] == g[1] && g[2] != null && g[2] == g[3] && g[0] != g[2] && g[4] == null, what + ": " + string.Join( ",", g ) );
		}

		// J17: set up partitioners and detectors, describe and remove them
		[Fact]
		public void SetUp()
		{
			Persons( "SetUpPersons" );
			foreach( string type in Partitioners )
			{
				// Arguments in order: source table, key expression, fields to compare, an optional
				// filter (null here), the partitioner's name, its type, assembly and Name=value
				// parameters.
				SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "SetUpPersons", "SUBSTRING(Name, 1, 3)", "Name, City", null, "SetUp" + type, Ns + type, "Core", "" );
				Assert.Contains( "Partitioner = " + Ns + type, SQLImproveDeduplicationPartitioner.DeduplicationInfoPartitioner( "SetUp" + type ) );
				// The match keys are checked only for the blocking partitioner: the first three
				// letters of each name, in name order.
				if( type == "BlockingPartitioner" )
					Assert.Equal( new object[] { "Eva", "Eva", "Han", "Han", "Ott" }, Database.Sql( "SELECT [q.MatchKey] FROM SetUpPersons ORDER BY Name" ).Rows.Cast<DataRow>().Select( r => r[0] ) );
			}
			foreach( string type in Detectors )
			{
				// The Threshold parameter is read into the detector, and its Info text shows it
				// back as "Threshold = 0.85".
				SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "SetUp" + type, Ns + type, "Core", "Threshold=0.85" );
				Assert.Contains( "Threshold = 0.85", SQLImproveDeduplicationDetector.DeduplicationInfoDetector( "SetUp" + type ) );
			}
			SQLImproveDeduplicationPartitioner.DeduplicationDeletePartitioner( "SetUpBlockingPartitioner" );
			// After the blocking partitioner is deleted, the source table is back to its own two
			// columns.
			Assert.Equal( 2, Database.Sql( "SELECT * FROM SetUpPersons" ).Columns.Count );
			// Once deleted, the name is unknown, and Info throws ArgumentException.
			Assert.Throws<ArgumentException>( () => SQLImproveDeduplicationPartitioner.DeduplicationInfoPartitioner( "SetUpBlockingPartitioner" ) );
			SQLImproveDeduplicationDetector.DeduplicationDeleteDetector( "SetUpSimpleDetector" );
			Assert.Throws<ArgumentException>( () => SQLImproveDeduplicationDetector.DeduplicationInfoDetector( "SetUpSimpleDetector" ) );
			// A run that names a deleted detector fails even though its partitioner still exists.
			Assert.Throws<ArgumentException>( () => SQLImproveDeduplication.Deduplicate( "SetUpWindowingPartitioner", "SetUpSimpleDetector", null ) );
		}

		// J18: every partitioner with every detector finds the known duplicate groups
		[Fact]
		public void Run()
		{
			Persons( "RunPersons" );
			foreach( string detector in Detectors )
				SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "Run" + detector, Ns + detector, "Core", detector == "SimpleDetector" ? "Threshold=0.85" : "" );
			foreach( string partitioner in Partitioners )
			{
				SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "RunPersons", "SUBSTRING(Name, 1, 3)", "Name, City", null, "Run" + partitioner, Ns + partitioner, "Core", "" );
				foreach( string detector in Detectors )
				{
					// Each run rewrites [q.Group] on the same table, so the assertion after it
					// sees only this run's result; four partitioners times five detectors make 20
					// runs.
					SQLImproveDeduplication.Deduplicate( "Run" + partitioner, "Run" + detector, null );
					AssertKnownDuplicates( Groups( "RunPersons" ), partitioner + " / " + detector );
				}
			}
			// the rule-based partitioner groups by a rule over the pair a, b; the match-key detector takes its groups
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "RunPersons", "SUBSTRING(a.Name, 1, 3) = SUBSTRING(b.Name, 1, 3)", "Name, City", null, "RunRulebased", Ns + "RulebasedPartitioner", "Core", "" );
			// The rule compares the aliases a and b of two records, using the same three-letter
			// key as the blocking runs above.
			SQLImproveDeduplication.Deduplicate( "RunRulebased", "RunMatchKeyDetector", null );
			AssertKnownDuplicates( Groups( "RunPersons" ), "RulebasedPartitioner" );
			// a window of two over the cities: the Hans pair comes first, the Eva pair last
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "RunPersons", "City", "Name, City", null, "RunWindow2", Ns + "WindowingPartitioner", "Core", "WindowSize=2" );
			// Sorted by City, the rows go Berlin, Berlin, Bonn, Potsdam, Potsdam, so a window of
			// two still holds each pair side by side, with the Bonn row between them.
			SQLImproveDeduplication.Deduplicate( "RunWindow2", "RunSimpleDetector", null );
			AssertKnownDuplicates( Groups( "RunPersons" ), "WindowSize=2" );
		}

		// TF-IDF weights from a frequency table (a: 1/4, b: 3/4, c unknown: the least 1/4), w = idf / max(tf) of the record
		// before its weights are set: a 4 and b 4/3, c 4; similarity a~a: 4 * 4 / sqrt( (16 + 16/9) * (16 + 16) )
		[Fact]
		public void FrequencyWeights()
		{
			// Token a appears once and b three times, four rows in all, which gives the relative
			// frequencies 1/4 and 3/4 that the weights above use.
			Database.Sql( "CREATE TABLE WeightTokens (Token NVARCHAR(10)); INSERT INTO WeightTokens VALUES ('a'), ('b'), ('b'), ('b')" );
			// Builds the frequency table named WeightTokens over the Token column of the table of
			// the same name, with no condition.
			SolreNia.SQLTools.BuildFrequencyTable( "WeightTokens", "WeightTokens", "Token", null, false, false );
			TFIDFDetector detector = new TFIDFDetector { FrequencyTable = "WeightTokens", WeightFormula = "idf / max(tf)", Threshold = 0 };
			// Compares record {a, b} with record {a, c}; the result is text of the form
			// name=value, and only the part after '=' is parsed below.
			string similarity = detector.DuplicateCheck( new object[] { "a", "b" }, new object[] { "a", "c" }, new SolreNia.IMatching[2] );
			// Only the shared token a adds to the dot product, 4 * 4 = 16, because b and c each
			// occur in one record only; the values are compared to ten decimal places.
			Assert.Equal( 16 / Math.Sqrt( ( 16 + 16.0 / 9 ) * 32 ), double.Parse( similarity.Split( '=' )[1], System.Globalization.CultureInfo.InvariantCulture ), 10 );
			// The parentheses must bind first: (1 + 2) * 3 is 9, while 1 + 2 * 3 would give 7.
			Assert.Equal( 9, SolreNia.Formula.Evaluate( "(1 + 2) * 3" ) );
		}

		[Fact]
		public void ThresholdAndTransitiveGroups()
		{
			Persons( "ThresholdPersons" );
			// Blocking by City puts each pair into one block, so only the threshold can keep them
			// apart.
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "ThresholdPersons", "City", "Name, City", null, "ThresholdBlocking", Ns + "BlockingPartitioner", "Core", "" );
			SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "Threshold99", Ns + "SimpleDetector", "Core", "Threshold=0.99" );
			SQLImproveDeduplication.Deduplicate( "ThresholdBlocking", "Threshold99", null );
			// At 0.99 the test expects every row's group to stay null.
			Assert.All( Groups( "ThresholdPersons" ), Assert.Null );

			// a chain of three links, A ~ D by the first field, D ~ B by the second, B ~ C by the first: one group of four,
			// through comparators named by type
			Database.Sql( "CREATE TABLE Transitive (Name NVARCHAR(10), Code NVARCHAR(10)); INSERT INTO Transitive VALUES ('x', '1'), ('y', '2'), ('y', '3'), ('x', '2'), ('z', '4')" );
			// The constant key 'all' puts all five rows in a single block, so every pair is
			// compared.
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "Transitive", "'all'", "Name, Code", null, "TransitiveBlocking", Ns + "BlockingPartitioner", "Core", "" );
			SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "Half", Ns + "SimpleDetector", "Core", "Threshold=0.5" );
			// The third argument names one comparator per compared field, split at '|': exact text
			// on Name and exact text on Code.
			SQLImproveDeduplication.Deduplicate( "TransitiveBlocking", "Half", "SolreNia.Text.Matching.ExactTextMatching|SolreNia.Text.Matching.ExactTextMatching" );
			string[] g = Groups( "Transitive" );
			// Name order puts the x and y rows before z. The first four can share a group only if
			// links are followed transitively, because (x, 1) and (y, 3) share no field. The z row
			// stays alone.
			Assert.True( g[0] != null && g.Take( 4 ).All( x => x == g[0] ) && g[4] == null, string.Join( ",", g ) );
			// One comparator for two fields is rejected with ArgumentException.
			Assert.Throws<ArgumentException>( () => SQLImproveDeduplication.Deduplicate( "TransitiveBlocking", "Half", "SolreNia.Text.Matching.ExactTextMatching" ) );
		}

		// incremental run: new records are compared with the old ones of their partition and take their group
		[Fact]
		public void IncrementalRun()
		{
			Persons( "OldPersons" );
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "OldPersons", "SUBSTRING(Name, 1, 3)", "Name, City", null, "IncrementalBlocking", Ns + "BlockingPartitioner", "Core", "" );
			SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "IncrementalSimple", Ns + "SimpleDetector", "Core", "Threshold=0.85" );
			// A full run on the old table first sets the groups that the incremental run must
			// reuse.
			SQLImproveDeduplication.Deduplicate( "IncrementalBlocking", "IncrementalSimple", null );
			// Kept so that the test can check that the incremental run leaves the old groups
			// unchanged.
			string[] old = Groups( "OldPersons" );
			Database.Sql( "CREATE TABLE NewPersons (Name NVARCHAR(100), City NVARCHAR(100)); INSERT INTO NewPersons VALUES ('Hans Maier', 'Berlin'), ('Karl Neu', 'Köln')" );
			// New rows are compared only with old rows of their partition, and the new table gets
			// its own [q.Group] column.
			SQLImproveDeduplication.DeduplicateIncremental( "NewPersons", "IncrementalBlocking", "IncrementalSimple", null );
			// In name order, the first new row is the Berlin one. It matches the old Berlin pair,
			// which sits at index 2 of the old order, and takes that group. The second new row
			// matches nothing.
			Assert.Equal( new[] { old[2], null }, Groups( "NewPersons" ) );
			Assert.Equal( old, Groups( "OldPersons" ) );
		}

		// incremental runs: a new record that links an old group and an old single takes the group; the rule-based and
		// the tokenizer partitioner pair old and new records whatever their ids
		[Fact]
		public void IncrementalLinks()
		{
			// Exact text comparison for Name and for City, one comparator per field.
			string exact = "SolreNia.Text.Matching.ExactTextMatching|SolreNia.Text.Matching.ExactTextMatching";
			Database.Sql( "CREATE TABLE OldLinks (Name NVARCHAR(20), City NVARCHAR(20)); INSERT INTO OldLinks VALUES ('Meier', 'Berlin'), ('Meier', 'Berlin'), ('Meyer', 'Potsdam');" +
				"CREATE TABLE NewLinks (Name NVARCHAR(20), City NVARCHAR(20)); INSERT INTO NewLinks VALUES ('Meyer', 'Berlin')" );
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "OldLinks", "'all'", "Name, City", null, "LinksBlocking", Ns + "BlockingPartitioner", "Core", "" );
			SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "LinksHalf", Ns + "SimpleDetector", "Core", "Threshold=0.5" );
			// In the old run, the two equal Berlin rows form a group and the Potsdam row stays
			// single.
			SQLImproveDeduplication.Deduplicate( "LinksBlocking", "LinksHalf", exact );
			SQLImproveDeduplication.DeduplicateIncremental( "NewLinks", "LinksBlocking", "LinksHalf", exact );
			// The new row shares City with the group and Name with the single row, and it must
			// take the existing group of row 0.
			Assert.Equal( Groups( "OldLinks" )[0], Groups( "NewLinks" ).Single() );

			Database.Sql( "CREATE TABLE OldIds (Name NVARCHAR(20), City NVARCHAR(20)); INSERT INTO OldIds VALUES ('Clara Wieck', 'Leipzig'), ('Friedrich Schiller', 'Jena'), ('Friedrich Schiller', 'Weimar');" +
				"CREATE TABLE NewIds (Name NVARCHAR(20), City NVARCHAR(20)); INSERT INTO NewIds VALUES ('Friedrich Schiller', 'Marbach')" );
			// The match-key detector takes the partitioner's pairs as duplicates.
			SQLImproveDeduplicationDetector.DeduplicationBuildDetector( "LinksMatchKey", Ns + "MatchKeyDetector", "Core", "" );
			// Each entry holds a key or rule and the partitioner type that reads it.
			foreach( string[] partitioner in new[] { new[] { "a.Name = b.Name", "RulebasedPartitioner" }, new[] { "Name", "TokenizerPartitioner" } } )
			{
				SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "OldIds", partitioner[0], "Name, City", null, "Links" + partitioner[1], Ns + partitioner[1], "Core", "" );
				SQLImproveDeduplication.Deduplicate( "Links" + partitioner[1], "LinksMatchKey", null );
				// Replaces the first eight characters of every old id with zeros, both in the user
				// table and in its q.Deduplication copy. The partitioners must then pair old and
				// new rows without relying on how their ids relate.
				Database.Sql( "UPDATE OldIds SET [q.Id] = REPLACE([q.Id], SUBSTRING([q.Id], 1, 8), '00000000'); UPDATE q.Deduplication.[OldIds] SET [q.Id] = REPLACE([q.Id], SUBSTRING([q.Id], 1, 8), '00000000')" );
				SQLImproveDeduplication.DeduplicateIncremental( "NewIds", "Links" + partitioner[1], "LinksMatchKey", null );
				// Index 1 in name order is the first of the two old rows that share a name, and
				// the new row with that name must join their group.
				Assert.Equal( Groups( "OldIds" )[1], Groups( "NewIds" ).Single() );
			}
			// the rule-based partitioner's filter holds for old and new records alike: the new record is not paired
			SQLImproveDeduplicationPartitioner.DeduplicationBuildPartitioner( "OldIds", "a.Name = b.Name", "Name, City", "b.City <> 'Marbach'", "LinksFiltered", Ns + "RulebasedPartitioner", "Core", "" );
			// The filter rejects any b record from Marbach, which is the city of the new row.
			SQLImproveDeduplication.Deduplicate( "LinksFiltered", "LinksMatchKey", null );
			SQLImproveDeduplication.DeduplicateIncremental( "NewIds", "LinksFiltered", "LinksMatchKey", null );
			// The new row is never paired, so its group stays null.
			Assert.Null( Groups( "NewIds" ).Single() );
		}
	}
}

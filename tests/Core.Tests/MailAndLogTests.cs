/*
 * Checks mail and log output against a local SMTP listener, a file, database tables and the event
 * log. ReceiveMail acts as an SMTP server on a second thread while the given action sends, and it
 * returns the message text it received. The invalid-row mails and logs list the rows that break a
 * rule inserted before them, and the rules are refreshed after insertion before any call uses
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SolreNia;
using SolreNia.Rules;
using Xunit;

namespace Core.Tests
{
	[Collection( "Database" )]
	public class MailAndLogTests
	{
		/// <summary>Receives one mail on localhost:25 as an SMTP server does and returns what it got</summary>
		static string ReceiveMail( Action send )
		{
			// Binds loopback port 25, where mail for the host localhost is delivered, so the port
			// must be free.
			TcpListener listener = new TcpListener( IPAddress.Loopback, 25 );
			listener.Start();
			StringBuilder received = new StringBuilder();
			Thread server = new Thread( () =>
			{
				using( TcpClient client = listener.AcceptTcpClient() )
				using( StreamReader reader = new StreamReader( client.GetStream() ) )
				using( StreamWriter writer = new StreamWriter( client.GetStream() ) { AutoFlush = true, NewLine = "\r\n" } )
				{
					// The greeting comes first, because the client waits for it before sending its
					// first command.
					writer.WriteLine( "220 localhost" );
					for( string line; ( line = reader.ReadLine() ) != null; )
					{
						// After DATA, every line up to the lone '.' line is the message; the '.'
						// line then falls through and gets the 250 reply that accepts the message.
						if( line.StartsWith( "DATA" ) )
						{
							writer.WriteLine( "354 go on" );
							while( ( line = reader.ReadLine() ) != "." )
								received.AppendLine( line );
						}
						// Every other command gets 250; QUIT gets 221 and ends the session.
						writer.WriteLine( line.StartsWith( "QUIT" ) ? "221 bye" : "250 ok" );
						if( line.StartsWith( "QUIT" ) )
							break;
					}
				}
			} );
			server.Start();
			try
			{
				send();
				// Waits at most ten seconds for the server thread and then returns whatever it has
				// collected.
				server.Join( 10000 );
			}
			finally
			{
				// Stopping the listener in finally frees the port even when sending throws.
				listener.Stop();
			}
			return received.ToString();
		}

		// J14: mail through SMTP on this machine; log to a file, a table and the event log
		[Fact]
		public void MailAndLog()
		{
			Database.Sql( "CREATE TABLE MailOrders (Id INT, Amount FLOAT); INSERT INTO MailOrders VALUES (1, 10), (2, -5)" );
			// With the rule Amount >= 0, the row with -5 is at first the only invalid one.
			SQLRuleManager.InsertRule( "MailAmount", "OnApplication", "Amount >= 0", null, "Finance", "active", 1, "MailOrders" );
			RuleManager.RefreshRules();

			string mail = ReceiveMail( () => SQLTools.SendMail( "localhost", "q@localhost", "steward@localhost", "Quality", "All checked" ) );
			Assert.Contains( "Subject: Quality", mail );
			Assert.Contains( "All checked", mail );
			mail = ReceiveMail( () => SQLTools.SendMailInvalid( "localhost", "q@localhost", "steward@localhost", "Invalid", "Rows:", "MailAmount" ) );
			// Invalid rows are written as their field values, each followed by '|'.
			Assert.Contains( "2|-5|", mail );
			Assert.DoesNotContain( "1|10|", mail );
			// the first 100 of 101 invalid records
			Database.Sql( "INSERT INTO MailOrders VALUES " + string.Join( ", ", Enumerable.Repeat( "(3, -1)", 100 ) ) );
			mail = ReceiveMail( () => SQLTools.SendMailInvalid( "localhost", "q@localhost", "steward@localhost", "Invalid", "Rows:", "MailAmount" ) );
			// With 101 invalid rows, the mail holds exactly 100 row lines, followed by a note.
			Assert.Equal( 100, Regex.Matches( mail, @"^(2\|-5|3\|-1)\|", RegexOptions.Multiline ).Count );
			Assert.Contains( ".....more than 100 records", mail );

			string file = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".csv" );
			// The first entry creates the file with a header line, and entries use ';' between
			// fields, with category and info in quotes.
			SQLTools.Log( "file://" + file, "Check", "first" );
			SQLTools.LogInvalid( "file://" + file, "Check", "invalid:", "MailAmount" );
			string[] lines = File.ReadAllLines( file );
			Assert.Equal( "Date;Category;Info", lines[0] );
			Assert.EndsWith( ";\"Check\";\"first\"", lines[1] );
			Assert.Contains( "2|-5|", File.ReadAllText( file ) );

			SQLTools.Log( "database://MailLog", "Check", "row one" );
			SQLTools.Log( "database://MailLog", "Check", "it's two" );
			// ORDER BY puts "it's two" first, which also shows the apostrophe was stored
			// unchanged.
			Assert.Equal( "it's two", Database.Sql( "SELECT Info FROM MailLog WHERE Category = 'Check' ORDER BY Info" ).Rows[0][0] );
			Assert.Equal( 2, Database.Sql( "SELECT COUNT(*) FROM MailLog WHERE UserName IS NOT NULL AND Date IS NOT NULL" ).Rows[0][0] );
			// An unknown rule name gives ArgumentException.
			Assert.Throws<ArgumentException>( () => SQLTools.LogInvalid( "database://MailLog", "Check", "x", "MailNone" ) );
			// A three-part name with a blank in it still reaches the table [Mail Log].
			SQLTools.Log( "database://q.dbo.Mail Log", "Check", "row three" );
			Assert.Equal( "row three", Database.Sql( "SELECT Info FROM [Mail Log]" ).Rows[0][0] );

			string events = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
			// Mono reads this variable and keeps event log entries as files under the given
			// folder.
			Environment.SetEnvironmentVariable( "MONO_EVENTLOG_TYPE", "local:" + events );
			SQLTools.Log( "event:", "QualityTest", "an entry" );
			Assert.Contains( "an entry", File.ReadAllText( Directory.GetFiles( events, "*.log", SearchOption.AllDirectories )[0] ) );
		}
	}
}

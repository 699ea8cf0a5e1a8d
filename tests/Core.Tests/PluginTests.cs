using System;
using System.IO;
using SolreNia.Text.Encoder;
using Xunit;

namespace Core.Tests
{
	[Collection( "Database" )]
	public class PluginTests
	{
		// J9: the script is wrapped, compiled through CodeDom into <temp>/<name>.dll; CREATE ASSEMBLY then goes to
		// SQL Server over a SqlConnection of its own, and the database stand-in refuses it. Placed where the code
		// loads assemblies from, the plug-in serves as a named type.
		[Fact]
		public void CompileAndUsePlugin()
		{
			string name = "Plugin" + Guid.NewGuid().ToString( "N" );
			string dll = Path.Combine( Path.GetTempPath(), name + ".dll" );
			// a warning (an unused variable) does not stop the compile
			Exception x = Assert.ThrowsAny<Exception>( () => SQLTextEncoder.AddPluginPhoneticScript( "int unused = 1; return text.ToUpper().Replace( \"E\", \"\" );", name ) );
			Assert.StartsWith( dll, x.Message );
			Assert.Contains( "CREATE ASSEMBLY is not rebuilt", x.Message );
			string copy = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, name + ".dll" );
			File.Copy( dll, copy );
			try
			{
				Assert.Equal( "ROBRT", SQLTextEncoder.Encode( "Robert", "Quality.Text.Encoder.Encoder", name, "" ).Value );
			}
			finally
			{
				File.Delete( copy );
			}
		}

		// a script with an error: the code returns before CREATE ASSEMBLY and makes no assembly;
		// it sends the compiler's errors to SqlContext.Pipe only inside SQL Server
		[Fact]
		public void ScriptWithError()
		{
			string name = "Plugin" + Guid.NewGuid().ToString( "N" );
			Assert.Null( Record.Exception( () => SQLTextEncoder.AddPluginPhoneticScript( "return text.Upper(;", name ) ) );
			Assert.False( File.Exists( Path.Combine( Path.GetTempPath(), name + ".dll" ) ) );
		}
	}
}

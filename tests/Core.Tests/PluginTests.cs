using System;
using System.IO;
using SolreNia.Text.Encoder;
using Xunit;

namespace Core.Tests
{
	public class PluginTests
	{
		// J9: the script is wrapped, compiled through CodeDom into <temp>/<name>.dll; CREATE ASSEMBLY then goes to
		// SQL Server over a SqlConnection of its own and fails here. Placed where the code loads assemblies from,
		// the plug-in serves as a named type.
		[Fact]
		public void CompileAndUsePlugin()
		{
			string name = "Plugin" + Guid.NewGuid().ToString( "N" );
			string dll = Path.Combine( Path.GetTempPath(), name + ".dll" );
			Exception x = Assert.ThrowsAny<Exception>( () => SQLTextEncoder.AddPluginPhoneticScript( "return text.ToUpper().Replace( \"E\", \"\" );", name ) );
			Assert.StartsWith( dll, x.Message );
			File.Copy( dll, Path.Combine( AppDomain.CurrentDomain.BaseDirectory, name + ".dll" ) );
			Assert.Equal( "ROBRT", SQLTextEncoder.Encode( "Robert", "Quality.Text.Encoder.Encoder", name, "" ).Value );
		}

		// a script with an error: the code sends the compiler's errors to SqlContext.Pipe only, and no assembly is made
		[Fact]
		public void ScriptWithError()
		{
			string name = "Plugin" + Guid.NewGuid().ToString( "N" );
			SQLTextEncoder.AddPluginPhoneticScript( "return text.Upper(;", name );
			Assert.False( File.Exists( Path.Combine( Path.GetTempPath(), name + ".dll" ) ) );
		}
	}
}

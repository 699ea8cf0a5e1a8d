/*
 * Exposes number matching to SQL Server as CLR functions and a procedure. Match looks up a matcher
 * type by name in an assembly and calls its Match method through Compiler.InvokeMethodExtern.
 * MatchingEuclidian and MatchingSimple build a fixed matcher and call it directly.
 * AddPluginMatchingScript registers the complete source of a ScriptNumberMatching as a plugin
 * assembly.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using SolreNia.Number.Matching;

namespace SolreNia.Number.Matching
{
    public class SQLNumberMatching
    {
        [SqlFunction(DataAccess = DataAccessKind.Read)]
        public static SqlDouble Match(
            object value1,
            object value2,
            string type,
            string assemblyString,
            string namedParameters)
        {
            string x = value1.ToString();
            string y = value2.ToString();

            // A name without a comma gets a default version, neutral culture and null public key
            // token appended, making it a full assembly display name. A name with any comma is
            // used unchanged.
            if (assemblyString.IndexOf(',') == -1)
                assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

            // The invoked Match must return a boxed double, or the cast fails.
            return new SqlDouble(
                (double)Compiler.InvokeMethodExtern(
                    type,
                    "Match",
                    namedParameters,
                    assemblyString,
                    new object[] { x, y }));
        }

        [SqlProcedure]
        public static void AddPluginMatchingScript(string script, string assemblyName)
        {
            ScriptNumberMatching scriptMatch = new ScriptNumberMatching();
            // A null or empty script leaves the default SourceCode of ScriptNumberMatching in
            // place.
            if (!String.IsNullOrEmpty(script)) scriptMatch.SourceCode = script;

            SQLTools.AddPlugin(
                scriptMatch.SourceCodeComplete,
                assemblyName,
                null);

            // When no script was given, the default complete source that was just registered is
            // also sent back to the caller through the SQL pipe.
            if (String.IsNullOrEmpty(script))
                SqlContext.Pipe.Send(scriptMatch.SourceCodeComplete);
        }

        [SqlFunction(IsDeterministic = true)]
        public static SqlDouble MatchingEuclidian(object value1, object value2)
        {
            string x = value1.ToString();
            string y = value2.ToString();

            EuclidianDistanceMatching match = new EuclidianDistanceMatching();
            return (SqlDouble)match.Match(x, y);
        }

        [SqlFunction(IsDeterministic = true)]
        public static SqlDouble MatchingSimple(object value1, object value2)
        {
            string x = value1.ToString();
            string y = value2.ToString();

            SimpleNumberMatching match = new SimpleNumberMatching();
            return (SqlDouble)match.Match(x, y);
        }
    }
}

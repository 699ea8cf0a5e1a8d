/*
 * Declares a partitioner configured through table, match key, field list, where clause and
 * incremental table, with Build, a NextPair sequence of Row arrays, ClearGroups and Delete.
 */
using System.Collections.Generic;

using SolreNia.Text.Matching;
using SolreNia.Data;

namespace SolreNia.Improve.Deduplication
{
	/// <summary>
	/// Interface for Partitioner
	/// </summary>
		public interface IPartitioner
		{
			string				Table					{set;get;}
			string				MatchKey				{set;get;}
			string				Fields					{set;get;}
			string[]			Columns					{get;}
			string				Where					{set;get;}         
			string				TableIncremental		{set;get;}
			bool				IsIncremental			{get;}
			
			void				Build();

			IEnumerable<Row[]>	NextPair();

			void				ClearGroups();
			void				Delete();
		}
}

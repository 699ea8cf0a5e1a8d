/*
 * Declares a disposable row reader: Read with a skip count, Reset, Columns and Pos.
 */
using System;

namespace SolreNia.Data
{
			public interface IReader
			:IDisposable
			{
				Row					Read( int skip = 0 );
                void                Reset();

				SolreNia.Data.Columns		Columns
				{
					get;
				}

				int			Pos
				{
					get;
				}
			}
}

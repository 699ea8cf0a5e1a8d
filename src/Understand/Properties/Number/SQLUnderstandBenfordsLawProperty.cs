/*
 * Wraps BenfordsLawProperty as a SQL Server aggregate. Init hands the base class a new instance,
 * Accumulate passes it each value, Merge gives the base another partial aggregate's property, and
 * Terminate returns the result. Read and Write serialize the state within 8000 bytes.
 */
using System.Data.SqlTypes;

using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Properties.Number
{
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
	public class SQLUnderstandBenfordsLawProperty : BaseDataProperty, IBinarySerialize
	{
		#region IBinarySerialize Members

		public void Init()
		{
			this.init(new Properties.Number.BenfordsLawProperty());
		}

		public void Accumulate(object value)
		{
			this.accumulate(value);
		}

		public void Merge(SQLUnderstandBenfordsLawProperty property)
		{
			this.merge(property.GetDataProperty());
		}

		public object Terminate()
		{
			return this.terminate();
		}

		public void Read(System.IO.BinaryReader r)
		{
			this.read(r);
		}

		public void Write(System.IO.BinaryWriter w)
		{
			this.write(w);
		}

		#endregion
	}
}

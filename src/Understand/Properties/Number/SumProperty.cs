/*
 * Reports the sum held in the NumberProperty base field _sum. Process returns it after the base
 * Process call. Terminate returns the text "Overflow" when the base has set _sumOverflow. GetValue
 * returns _sum with no overflow check.
 */
using System;

namespace SolreNia.Understand.Properties.Number
{
	/// <summary>
	/// It calculates sum
	/// </summary>
	[Serializable]
	public class SumProperty : NumberProperty, IDataProperty
	{
		public string Name { get { return "Number.Sum"; } }

		public string Description { get { return ""; } }

		public override object Process(object value)
		{
			base.Process(value);

			return _sum;
		}

		public override object Terminate()
		{
			base.Terminate();
			if (_sumOverflow)
				return "Overflow";

			return _sum;
		}

		public object GetValue()
		{
			return _sum;
		}
	}
}

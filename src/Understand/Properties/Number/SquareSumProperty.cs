/*
 * Reports the sum of squares held in the NumberProperty base field _squareSum. Process returns it
 * after calling the base Process. Terminate returns the text "Overflow" instead when the base has
 * set _squareSumOverflow. GetValue returns the field without that check.
 */
using System;

namespace SolreNia.Understand.Properties.Number
{
	/// <summary>
	/// It calculates the square sum
	/// </summary>
	[Serializable]
	public class SquareSumProperty : NumberProperty, IDataProperty
	{
		public string Name { get { return "Number.SquareSum"; } }

		public string Description { get { return "Sum of squares."; } }

		public override object Process(object value)
		{
			base.Process(value);

			return _squareSum;
		}

		public override object Terminate()
		{
			base.Terminate();

			if (_squareSumOverflow)
				return "Overflow";

			return _squareSum;
		}

		public object GetValue()
		{
			return _squareSum;
		}
	}
}

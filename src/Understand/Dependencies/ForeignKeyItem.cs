/*
 * Holds one candidate relation between two columns as an immutable value: the relation text, its
 * ratio or similarity, and optional counts of left-only, right-only and shared distinct values.
 * The counts stay null when the analysis compares only names.
 */
namespace SolreNia.Understand.Dependencies
{
	public struct ForeignKeyItem
	{
		private string _relation;
		private int? _leftValues;
		private int? _rightValues;
		private int? _sharedValues;
		private double _ratio;

		public ForeignKeyItem(string relation, int? leftValues, int? rightValues, int? sharedValues, double ratio)
		{
			_relation = relation;
			_leftValues = leftValues;
			_rightValues = rightValues;
			_sharedValues = sharedValues;
			_ratio = ratio;
		}

		public string Relation
		{
			get
			{
				return _relation;
			}
		}

		public int? LeftValues
		{
			get
			{
				return _leftValues;
			}
		}

		public int? RightValues
		{
			get
			{
				return _rightValues;
			}
		}

		public int? SharedValues
		{
			get
			{
				return _sharedValues;
			}
		}

		public double Ratio
		{
			get
			{
				return _ratio;
			}
		}
	}
}

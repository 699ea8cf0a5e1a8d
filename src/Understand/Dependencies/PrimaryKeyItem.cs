/*
 * An immutable result for one candidate key: the comma-separated column names, the distinct-to-row
 * ratio that qualified them, and how many columns the set holds.
 */
namespace SolreNia.Understand.Dependencies
{
	public struct PrimaryKeyItem
	{
		private string _columns;
		private double _ratio;
		private int _countColumns;

		public PrimaryKeyItem(string columns, double ratio, int countColumns)
		{
			_columns = columns;
			_ratio = ratio;
			_countColumns = countColumns;
		}

		public string Columns
		{
			get
			{
				return _columns;
			}
		}

		public double Ratio
		{
			get
			{
				return _ratio;
			}
		}

		public int CountColumns
		{
			get
			{
				return _countColumns;
			}
		}
	}
}

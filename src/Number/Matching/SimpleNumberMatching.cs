using System;
using System.Data.SqlTypes;

namespace SolreNia.Number.Matching
{
	[Serializable]
	public class SimpleNumberMatching
	:	BaseNumberMatching
	{
		private decimal	_maxDistance			=	100.0m;

		/// <summary>
		/// Gets or sets maximum distance between two relativ equal numbers.
		/// </summary>
		/// <value>The max distance.</value>
		public decimal		MaxDistance
		{
			get
			{
				return _maxDistance;
			}

			set
			{
				_maxDistance	=	value;
			}
		}

		protected override double DoMatch( string text1, string text2 )
		{
			try
			{
				// Any conversion failure falls through to a score of 0.
				decimal	num1	=	Convert.ToDecimal( text1 );
				decimal	num2	=	Convert.ToDecimal( text2 );

				/// If the relativ distance mis not, return for identitiy 1.0 else 0.0
				decimal	delta	=	Math.Abs( num1 - num2 );

				// A zero MaxDistance demands exact equality.
				if( _maxDistance == Decimal.Zero )
				{
					return ( delta == Decimal.Zero ) ? 1.0 : 0.0;
				}

				if( delta > _maxDistance )
					return 0.0;

				// Linear falloff: a delta of 25 with MaxDistance 100 scores 0.75.
				return 1.0 - (double)( delta / _maxDistance );
			}
			catch( System.Exception )
			{
			}

			return 0.0;
		}
	}
}

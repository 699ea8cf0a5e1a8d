namespace SolreNia
{
	public static class NumberTools
	{
		/// <summary>
		/// Berechnet die Quersumme.
		/// </summary>
		/// <param name="num"></param>
		/// <returns>Quersumme; Werte kleiner als 10 unverändert.</returns>
		public static int SumOfDigits(int num)
		{
			// Only one pass: 99 gives 18, not 9. Negative values are returned unchanged.
			if (num > 9) 
			{
	    		string tempStr = num.ToString();
	    		num = 0;
	    		foreach (char c in tempStr) 
					num += c - '0';
	  		}
	  		return num;
		}		
	}
}

using System;

namespace SolreNia
{
	/// <summary>
	/// Categories of types
	/// </summary>
	public enum TypeCategory
	{
		Unknown			=	0,
		Null			=	1,
		String			=	2,
		Integer			=	3,
		FloatingPoint	=	4,
		DateTime		=	5,
		/// <summary>
		/// Max equals the number of categories before it.
		/// </summary>
		Max				=	6
	}
}

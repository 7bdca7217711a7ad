/*
 * Six named constants, valued 0 to 5 in declaration order.
 */
using System;

namespace fennevia.AFM.Shared
{
	public enum ActFieldDataType
	{
		Number,
		Currency,
		Character,
		Date,
		DateTime,
		YesNo
	}
}

/*
 * Holds the minimum, maximum and granularity of one value range, with a bracketed text form
 * listing all three.
 */
using System;
using System.Runtime.InteropServices;

namespace SollaRix
{
	//! \brief Container for holding ValidDataRange
	[Serializable()] [ComVisible(false)]
	public struct ValidDataRange
	{
		public int minValue;
		public int maxValue;
		public int granularity;

		public override string ToString()
		{
			return string.Format("[minValue = {0}, maxValue = {1}, granularity = {2}]", minValue, maxValue, granularity);
		}

	};

}

/*
 * License management exception that also maps service error codes to the library's negative result
 * codes.
 */
using System;

namespace BriteVel.Common
{
	public partial class LicenseManagerException
	{
		/// <summary>
		/// Only 101, 106 and 110 map specially (106 gives -56); every other code, zero included,
		/// yields -1.
		/// </summary>
		internal static int MapErrorCode(int errorCode)
		{
			int result;
			if (errorCode == 101)
			{
				result = -54;
				return result;
			}
			if (errorCode == 106)
			{
				result = -56;
				return result;
			}
			if (errorCode == 110)
			{
				result = -55;
				return result;
			}
			result = -1;
			return result;
		}
	}
}

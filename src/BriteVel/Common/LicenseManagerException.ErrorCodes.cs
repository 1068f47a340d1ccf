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
			if (errorCode == 101)
			{
				return -54;
			}
			if (errorCode == 106)
			{
				return -56;
			}
			if (errorCode == 110)
			{
				return -55;
			}
			return -1;
		}
	}
}

/*
 * Stand-in for the program's hidden constant tables. Their data and decoder are not in this
 * repository and are not restored: every index gives 0.
 */
internal static class ConstantArrays
{
	internal static int GetInt(int index)
	{
		return 0;
	}

	internal static double GetDouble(int index)
	{
		return 0;
	}
}

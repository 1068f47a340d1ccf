/*
 * Stand-in for the program's hidden string table. Its data and decoder are not in this
 * repository and are not restored: every id gives an empty string.
 */
internal static class StringTable
{
	internal static string GetString(int id)
	{
		return string.Empty;
	}
}

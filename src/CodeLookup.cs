/// <summary>
/// Tree node with Symbol or Left/Right children; ToErrorCode maps listed statuses to negative
/// codes, others to -1.
/// </summary>
internal sealed class CodeLookup
{
	internal bool IsLeaf;

	internal ushort Symbol;

	internal CodeLookup Left;

	internal CodeLookup Right;

	internal static int ToErrorCode(int code)
	{
		return code switch
		{
			71 => -5, 
			72 => -31, 
			73 => -2, 
			74 => -4, 
			76 => -7, 
			77 => -8, 
			78 => -3, 
			79 => -6, 
			80 => -11, 
			_ => -1, 
		};
	}
}

/// <summary>
/// Holds two CodeLookup references, Left and Right, as one pair.
/// </summary>
internal sealed class NodePair
{
	internal CodeLookup Left;

	internal CodeLookup Right;
}

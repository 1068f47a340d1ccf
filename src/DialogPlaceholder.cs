/// <summary>
/// Empty class with no members, so it carries no data or behaviour.
/// </summary>
internal class DialogPlaceholder
{
}

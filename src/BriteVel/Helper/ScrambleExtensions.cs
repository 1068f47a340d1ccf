/*
 * Stand-in for the unscrambling of the floating server's feature reply. The server is another
 * program and its scrambling is not in this repository, so the text is given back unchanged.
 */
namespace BriteVel.Helper
{
    internal static class ScrambleExtensions
    {
        internal static string GetUnscrambledString(this string text, string key)
        {
            return text;
        }
    }
}

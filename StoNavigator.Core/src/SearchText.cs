/*
 * Normalizes search text: null becomes empty, then it is trimmed, upper-cased, and Ё is folded
 * into Е.
 */
namespace StoNavigator.Core;

public static class SearchText
{
    public static string Normalize(string text) => (text ?? "").Trim().ToUpperInvariant().Replace('Ё', 'Е');
}

/*
 * Normalizes each row name once, keyed by revision id, so that Find can filter the held rows by
 * kind, status and query words without normalizing names again.
 */
using StoNavigator.Core;

namespace StoNavigator.Storage;

/// <summary>Immutable snapshot for search that normalizes the names only once.</summary>
public sealed class CatalogSearchSnapshot
{
    private readonly IReadOnlyList<CatalogRow> rows;
    private readonly Dictionary<string, string> rowText;

    internal CatalogSearchSnapshot(IReadOnlyList<CatalogRow> rows)
    {
        this.rows = rows;
        // ToDictionary throws if two rows share a RevisionId.
        rowText = rows.ToDictionary(r => r.RevisionId,
            r => SearchText.Normalize(r.Name));
    }

    public IReadOnlyList<CatalogRow> Rows => rows;

    /// <summary>Searches the snapshot without touching the database.</summary>
    public IReadOnlyList<CatalogRow> Find(DocumentKind? kind = null, string? query = null,
        RevisionStatus? status = null)
    {
        // A null separator splits on whitespace; if no words result, All is true and only kind and
        // status filter.
        string[] words = SearchText.Normalize(query).Split(
            (char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        return rows.Where(r =>
            (kind is null || r.Kind == kind) &&
            (status is null || r.Status == status) &&
            words.All(word => rowText[r.RevisionId].Contains(word))).ToList();
    }
}

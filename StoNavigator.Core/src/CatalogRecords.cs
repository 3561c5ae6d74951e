/*
 * Immutable records carry document and revision input, catalog rows and standard-to-form links,
 * each with computed Russian display text for lists.
 */
namespace StoNavigator.Core;

public sealed record DocumentInput(DocumentKind Kind, string Name, string? Code = null, string? Description = null, string? FormType = null);
public sealed record RevisionInput(string? SourceLabel = null, string? EffectiveDate = null);
/// <summary>
/// One row joins a document, one of its revisions and its stored file; RelatedCount is carried as
/// passed in.
/// </summary>
public sealed record CatalogRow(string DocumentId, DocumentKind Kind, string Name, string? Code, string? Description, string? FormType, string RevisionId, int Sequence, string? SourceLabel, string? EffectiveDate, RevisionStatus Status, string FileId, string RelativePath, string Hash, long Size, int RelatedCount)
{
    public string Label => (Code ?? "Без обозначения") + " · " + Name;
    public string RevisionLabel => SourceLabel ?? "не указано";
    /// <summary>
    /// Any status other than Active or Archived falls to the default arm.
    /// </summary>
    public string StatusLabel => Status switch { RevisionStatus.Active => "Действует", RevisionStatus.Archived => "Архив", _ => "Проект" };
    public override string ToString() => $"{Label} — {RevisionLabel} ({StatusLabel})"; }
public sealed record ApplicationLink(string Id, string StandardRevisionId, string FormRevisionId, string Clause, string Quote, bool Verified, string Source, string? StandardName, string? StandardCode, string? StandardLabel, string? FormName, string? FormLabel, bool Current)
{ public string VerificationLabel => Verified && Current ? "Проверено" : "Требует проверки";
    /// <summary>
    /// Missing code or label gets a placeholder, but a null StandardName interpolates as empty
    /// text.
    /// </summary>
    public string Display => $"{StandardCode ?? "Без обозначения"} · {StandardName}\nРедакция: {StandardLabel ?? "не указано"} · {Clause}\n{Quote}\n{VerificationLabel} · Источник: {Source}"; }

namespace StoNavigator.Storage;

/// <summary>Ergebnis der Veröffentlichung mit vorbereitetem Backup.</summary>
public sealed record PublishedDraft(string RevisionId, string Backup);

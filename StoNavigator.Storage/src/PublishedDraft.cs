namespace StoNavigator.Storage;

/// <summary>Outcome of publishing, with the backup prepared for it.</summary>
public sealed record PublishedDraft(string RevisionId, string Backup);

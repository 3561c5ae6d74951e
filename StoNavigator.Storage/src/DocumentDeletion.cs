namespace StoNavigator.Storage;

/// <summary>
/// Outcome of a deletion, with its backup and the number of revisions and links it affected.
/// </summary>
public sealed record DocumentDeletion(string Backup, int Revisions, int Links);

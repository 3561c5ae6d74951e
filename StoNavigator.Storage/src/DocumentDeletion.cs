namespace StoNavigator.Storage;

/// <summary>
/// Ergebnis einer Löschung mit Backup und der Anzahl betroffener Revisionen und Verknüpfungen.
/// </summary>
public sealed record DocumentDeletion(string Backup, int Revisions, int Links);

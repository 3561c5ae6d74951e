namespace StoNavigator.Storage;

/// <summary>
/// Ein Paketeintrag. Quellenbezüge reisen nicht im Eintrag selbst, sondern als eigene Einträge mit demselben
/// <paramref name="Key"/> (<see cref="PackageLink"/>).
/// </summary>
public sealed record PackageItem(
    string Key,
    string Action,
    Core.DocumentInput Card,
    Core.RevisionInput Revision,
    Core.RevisionStatus Status,
    string? ExistingRevisionId,
    string File,
    string Sha256,
    string Origin,
    string? MissingReason = null);

/// <summary>Ein Quellenbezug aus einem Paket.</summary>
public sealed record PackageLink(
    string Key,
    string FormKey,
    string Clause,
    string Quote,
    string Origin,
    string? Question = null);

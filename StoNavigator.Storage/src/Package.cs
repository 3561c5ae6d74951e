namespace StoNavigator.Storage;

/// <summary>
/// A package entry. Source links do not travel in the entry itself but as separate entries with the same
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

/// <summary>A source link from a package.</summary>
public sealed record PackageLink(
    string Key,
    string FormKey,
    string Clause,
    string Quote,
    string Origin,
    string? Question = null);

using System.Collections.Generic;

namespace StoNavigator.Storage;

/// <summary>
/// Manifest of a backup ZIP.
///
///   Format → version of the backup's file layout, NOT the database schema
///   Schema → database schema version
/// </summary>
public sealed record BackupManifest(
    int Format,
    int Schema,
    string AppVersion,
    string CreatedAt,
    List<BackupEntry> Files,
    bool OriginalHashesVerified = true);

/// <summary>
/// One entry in the backup manifest.
/// </summary>
public sealed record BackupEntry(
    string Path,
    long Size,
    string Sha256);

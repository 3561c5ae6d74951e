using System.Collections.Generic;

namespace StoNavigator.Storage;

/// <summary>
/// Manifest für Backup-ZIP.
///
///   Format → Backup-Dateistruktur-Version, NICHT DB-Schema
///   Schema → DB-Schema-Version
/// </summary>
public sealed record BackupManifest(
    int Format,
    int Schema,
    string AppVersion,
    string CreatedAt,
    List<BackupEntry> Files,
    bool OriginalHashesVerified = true);

/// <summary>
/// Einzelner Eintrag im Backup-Manifest.
/// </summary>
public sealed record BackupEntry(
    string Path,
    long Size,
    string Sha256);

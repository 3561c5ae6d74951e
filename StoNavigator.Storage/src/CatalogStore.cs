using Microsoft.Data.Sqlite;
using StoNavigator.Core;

namespace StoNavigator.Storage;

/// <summary>The catalog database: brings its schema to Schema.Version and reads revisions, links and history.</summary>
public sealed class CatalogStore : IDisposable
{
    private readonly SqliteConnection connection;

    public CatalogStore(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // The store holds its one connection for its whole life; a pooled one could keep a schema that another
        // connection has since changed.
        connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, ForeignKeys = true, Pooling = false }.ToString());
        connection.Open();
        try
        {
            var version = Convert.ToInt32(Command("PRAGMA user_version").ExecuteScalar());
            // An unknown version is refused before anything is written, so a newer file stays as it was.
            var script = version switch
            {
                0 => Schema.Create + Schema.Upgrade1To2,
                1 => Schema.Upgrade1To2,
                Schema.Version => null,
                _ => throw new InvalidDataException($"Версия базы каталога {version} не поддерживается этой программой.")
            };
            if (script is null) return;
            // One transaction, so a failed upgrade leaves the file at its old version.
            using var transaction = connection.BeginTransaction();
            using var command = Command(script);
            command.Transaction = transaction;
            command.ExecuteNonQuery();
            transaction.Commit();
        }
        catch { connection.Dispose(); throw; }
    }

    public CatalogSearchSnapshot Snapshot() => new(Read("""
        SELECT d.Id, d.Kind, d.Name, d.Code, d.Description, d.FormType, r.Id, r.Sequence, r.SourceLabel, r.EffectiveDate, r.Status,
          f.Id, f.Path, f.Sha256, f.Size, (SELECT COUNT(*) FROM Links l WHERE r.Id IN (l.StandardRevisionId, l.FormRevisionId))
        FROM Revisions r JOIN Documents d ON d.Id=r.DocumentId LEFT JOIN Files f ON f.Id=r.FileId
        ORDER BY d.Kind DESC, d.Name, r.Sequence
        """, null, r => new CatalogRow(r.GetString(0), Enum.Parse<DocumentKind>(r.GetString(1)), r.GetString(2), r[3] as string, r[4] as string,
        r[5] as string, r.GetString(6), r.GetInt32(7), r[8] as string, r[9] as string, Enum.Parse<RevisionStatus>(r.GetString(10)),
        r[11] as string ?? "", r[12] as string ?? "", r[13] as string ?? "", r.IsDBNull(14) ? 0 : r.GetInt64(14), r.GetInt32(15))));

    public IReadOnlyList<ApplicationLink> Links(string revisionId) => Read("""
        SELECT l.Id, l.StandardRevisionId, l.FormRevisionId, l.Clause, l.Quote, l.Verified, l.Source,
          sd.Name, sd.Code, sr.SourceLabel, fd.Name, fr.SourceLabel, sr.Status='Active' AND fr.Status='Active'
        FROM Links l JOIN Revisions sr ON sr.Id=l.StandardRevisionId JOIN Documents sd ON sd.Id=sr.DocumentId
          JOIN Revisions fr ON fr.Id=l.FormRevisionId JOIN Documents fd ON fd.Id=fr.DocumentId
        WHERE $revision IN (l.StandardRevisionId, l.FormRevisionId)
        """, revisionId, r => new ApplicationLink(r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetBoolean(5),
        r.GetString(6), r[7] as string, r[8] as string, r[9] as string, r[10] as string, r[11] as string, r.GetBoolean(12)));

    public IReadOnlyList<HistoryEvent> History(string revisionId) => Read("""
        SELECT Id, Time, Action, ObjectId, BeforeJson, AfterJson, RevisionId, Sha256, PackageId
        FROM History WHERE RevisionId=$revision ORDER BY Time
        """, revisionId, r => new HistoryEvent(r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3), r[4] as string ?? "",
        r[5] as string ?? "", r[6] as string ?? "", r[7] as string ?? "", r[8] as string ?? ""));

    public void Dispose() => connection.Dispose();

    private SqliteCommand Command(string sql)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        return command;
    }

    private List<T> Read<T>(string sql, string? revisionId, Func<SqliteDataReader, T> row)
    {
        using var command = Command(sql);
        if (revisionId is not null) command.Parameters.AddWithValue("$revision", revisionId);
        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read()) rows.Add(row(reader));
        return rows;
    }
}

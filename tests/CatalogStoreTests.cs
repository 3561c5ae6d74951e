using Microsoft.Data.Sqlite;
using StoNavigator.Core;
using StoNavigator.Storage;
using static StoNavigator.Tests.Fixtures;

namespace StoNavigator.Tests;

public sealed class CatalogStoreTests
{
    private const string Indexes = "SELECT COUNT(*) FROM sqlite_master WHERE name IN ('LinksByStandard','LinksByForm','HistoryByRevision')";

    [Fact]
    public void SchemaIsCreatedUpgradedOrRefused()
    {
        var database = Path.Combine(Temp(), "Data", "catalog.db");
        new CatalogStore(database).Dispose();
        Assert.Equal(2L, Sql(database, "PRAGMA user_version"));
        Assert.Equal(3L, Sql(database, Indexes));

        Catalog(Path.Combine(database, "..", ".."));
        Sql(database, "DROP INDEX LinksByStandard; DROP INDEX LinksByForm; DROP INDEX HistoryByRevision; PRAGMA user_version=1;");
        new CatalogStore(database).Dispose();
        Assert.Equal(2L, Sql(database, "PRAGMA user_version"));
        Assert.Equal(3L, Sql(database, Indexes));
        Assert.Equal(4L, Sql(database, "SELECT COUNT(*) FROM Revisions"));

        Sql(database, "PRAGMA user_version=3;");
        Assert.Throws<InvalidDataException>(() => new CatalogStore(database));
        Assert.Equal(3L, Sql(database, "PRAGMA user_version"));
    }

    [Fact]
    public void SnapshotFindsByWordsKindAndStatus()
    {
        using var store = new CatalogStore(Catalog(Temp()));
        var snapshot = store.Snapshot();
        Assert.Equal(["s1-old", "s1-new", "s2-1", "f1-1"], snapshot.Find(query: " ").Select(r => r.RevisionId));
        Assert.Equal(["s2-1"], snapshot.Find(query: "материалов учет").Select(r => r.RevisionId));
        Assert.Equal(["f1-1"], snapshot.Find(DocumentKind.Form).Select(r => r.RevisionId));
        Assert.Equal(["s1-old"], snapshot.Find(status: RevisionStatus.Archived).Select(r => r.RevisionId));
        Assert.Equal([1, 1, 0, 2], snapshot.Rows.Select(r => r.RelatedCount));
        var row = snapshot.Rows[1];
        Assert.Equal(("СТО-01", "ред. 2", "2026-01-01", "Data/Files/s1.docx", 10L), (row.Code, row.SourceLabel, row.EffectiveDate, row.RelativePath, row.Size));
        Assert.Equal(("", 0L), (snapshot.Rows[0].RelativePath, snapshot.Rows[0].Size));
    }

    [Fact]
    public void LinksAndHistoryOfARevision()
    {
        using var store = new CatalogStore(Catalog(Temp()));
        var links = store.Links("f1-1").OrderBy(l => l.Id).ToList();
        Assert.Equal(("l-new", true, "Проверено"), (links[0].Id, links[0].Current, links[0].VerificationLabel));
        Assert.Equal(("l-old", false, "Требует проверки"), (links[1].Id, links[1].Current, links[1].VerificationLabel));
        Assert.Equal(("Порядок закупок", "СТО-01", "ред. 1", "Заявка на закупку", "ред. 3"),
            (links[1].StandardName, links[1].StandardCode, links[1].StandardLabel, links[1].FormName, links[1].FormLabel));
        Assert.Equal(["l-old"], store.Links("s1-old").Select(l => l.Id));
        var history = store.History("s1-new");
        Assert.Equal(["h1", "h2"], history.Select(h => h.Id));
        Assert.Equal(("", "", "s1-new", new string('a', 64), ""), (history[0].Before, history[0].After, history[0].RevisionId, history[0].Hash, history[0].PackageId));
    }

    [Fact]
    public void SchemaRefusesBrokenCatalogs()
    {
        var database = Catalog(Temp());
        foreach (var sql in new[]
        {
            "INSERT INTO Revisions VALUES('s1-3','s1',3,NULL,NULL,'Active',NULL,'2026-03-01')",
            "INSERT INTO Documents VALUES('s3','Standard','Другой','СТО-01','СТО-01',NULL,NULL)",
            "INSERT INTO Links VALUES('l-back','f1-1','s1-new','п. 1','Цитата',0,'импорт')",
        })
            Assert.Throws<SqliteException>(() => Sql(database, sql));
    }
}

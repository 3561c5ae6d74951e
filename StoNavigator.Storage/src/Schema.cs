namespace StoNavigator.Storage;

internal static class Schema
{
    /// <summary>
    /// This is the target version. It equals the user_version that Upgrade1To2 writes, not the 1
    /// that Create writes.
    /// </summary>
    public const int Version=2;
    /// <summary>
    /// Adds lookup indexes on both ends of a link and on history by revision and time, then raises
    /// user_version. Its CREATE INDEX statements lack IF NOT EXISTS, so a second run on the same
    /// database fails.
    /// </summary>
    public const string Upgrade1To2="""
        CREATE INDEX LinksByStandard ON Links(StandardRevisionId);
        CREATE INDEX LinksByForm ON Links(FormRevisionId);
        CREATE INDEX HistoryByRevision ON History(RevisionId,Time);
        PRAGMA user_version=2;
        """;
    /// <summary>
    /// Keeps its data rules in the database itself. A CodeKey is unique among Standards, while
    /// Forms and null keys are exempt. Each document has at most one Active revision and distinct
    /// positive sequence numbers. A file needs a 64-character hash and a nonzero size. Triggers on
    /// insert and update require every link to join a Standard revision to a Form revision. One
    /// pair cannot be linked twice with the same clause and quote, and a given source hash is
    /// recorded once.
    /// </summary>
    public const string Create="""
        CREATE TABLE Documents(
          Id TEXT PRIMARY KEY, Kind TEXT NOT NULL CHECK(Kind IN ('Standard','Form')),
          Name TEXT NOT NULL CHECK(length(trim(Name))>0), Code TEXT, CodeKey TEXT, Description TEXT, FormType TEXT);
        CREATE UNIQUE INDEX StandardCode ON Documents(CodeKey) WHERE Kind='Standard' AND CodeKey IS NOT NULL;
        CREATE TABLE Files(Id TEXT PRIMARY KEY, Path TEXT NOT NULL UNIQUE, Sha256 TEXT NOT NULL CHECK(length(Sha256)=64), Size INTEGER NOT NULL CHECK(Size>0));
        CREATE TABLE Revisions(
          Id TEXT PRIMARY KEY, DocumentId TEXT NOT NULL REFERENCES Documents(Id), Sequence INTEGER NOT NULL CHECK(Sequence>0),
          SourceLabel TEXT, EffectiveDate TEXT, Status TEXT NOT NULL CHECK(Status IN ('Draft','Active','Archived')),
          FileId TEXT REFERENCES Files(Id), CreatedAt TEXT NOT NULL, UNIQUE(DocumentId,Sequence));
        CREATE UNIQUE INDEX OneActive ON Revisions(DocumentId) WHERE Status='Active';
        CREATE TABLE Links(Id TEXT PRIMARY KEY, StandardRevisionId TEXT NOT NULL REFERENCES Revisions(Id),
          FormRevisionId TEXT NOT NULL REFERENCES Revisions(Id), Clause TEXT NOT NULL CHECK(length(trim(Clause))>0),
          Quote TEXT NOT NULL CHECK(length(trim(Quote))>0), Verified INTEGER NOT NULL CHECK(Verified IN (0,1)),
          Source TEXT NOT NULL CHECK(length(trim(Source))>0),
          UNIQUE(StandardRevisionId,FormRevisionId,Clause,Quote));
        CREATE TRIGGER LinkKindsInsert BEFORE INSERT ON Links BEGIN
          SELECT CASE WHEN (SELECT d.Kind FROM Revisions r JOIN Documents d ON d.Id=r.DocumentId WHERE r.Id=NEW.StandardRevisionId)!='Standard'
            OR (SELECT d.Kind FROM Revisions r JOIN Documents d ON d.Id=r.DocumentId WHERE r.Id=NEW.FormRevisionId)!='Form'
            THEN RAISE(ABORT,'Wrong link kinds') END; END;
        CREATE TRIGGER LinkKindsUpdate BEFORE UPDATE ON Links BEGIN
          SELECT CASE WHEN (SELECT d.Kind FROM Revisions r JOIN Documents d ON d.Id=r.DocumentId WHERE r.Id=NEW.StandardRevisionId)!='Standard'
            OR (SELECT d.Kind FROM Revisions r JOIN Documents d ON d.Id=r.DocumentId WHERE r.Id=NEW.FormRevisionId)!='Form'
            THEN RAISE(ABORT,'Wrong link kinds') END; END;
        CREATE TABLE ImportPackages(Id TEXT PRIMARY KEY, SourceHash TEXT NOT NULL UNIQUE, ManifestHash TEXT NOT NULL,
          StandardDocumentId TEXT NOT NULL REFERENCES Documents(Id), AppliedAt TEXT NOT NULL, Path TEXT NOT NULL);
        CREATE TABLE History(Id TEXT PRIMARY KEY, Time TEXT NOT NULL, Action TEXT NOT NULL, ObjectId TEXT NOT NULL,
          BeforeJson TEXT, AfterJson TEXT, RevisionId TEXT REFERENCES Revisions(Id), Sha256 TEXT, PackageId TEXT REFERENCES ImportPackages(Id));
        CREATE TABLE WorkSessions(Id TEXT PRIMARY KEY, RevisionId TEXT NOT NULL REFERENCES Revisions(Id),
          Path TEXT NOT NULL UNIQUE, OriginalHash TEXT NOT NULL, CreatedAt TEXT NOT NULL);
        PRAGMA user_version=1;
        """;
}

using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using StoNavigator.Storage;

namespace StoNavigator.Tests;

/// <summary>Temporary folders, DOCX files, preview caches, seeded catalogs and runs of the built programs.</summary>
internal static class Fixtures
{
    /// <summary>
    /// Found by walking up from the test binaries to the folder that holds StoNavigator.sln, so
    /// tests run against that checkout's out/ build.
    /// </summary>
    public static readonly string Out = Path.Combine(FindRoot(AppContext.BaseDirectory), "out");
    public static string Worker => Path.Combine(Out, "App", "StoNavigator.Word.exe");

    /// <summary>
    /// AppContext.BaseDirectory ends with a separator. Trimming it makes each step move one folder
    /// up instead of first returning the same folder.
    /// </summary>
    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "StoNavigator.sln")) ? folder : FindRoot(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(folder))!);

    /// <summary>
    /// One folder per test process, so parallel runs never share files.
    /// </summary>
    private static readonly string Base = Path.Combine(Path.GetTempPath(), "stonavigator-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Every Temp() folder sits under Base, so deleting Base at exit clears all of them, including
    /// any a test left behind.
    /// </summary>
    static Fixtures() => AppDomain.CurrentDomain.ProcessExit += (_, _) => { if (Directory.Exists(Base)) Directory.Delete(Base, true); };

    public static string Temp() => Directory.CreateDirectory(Path.Combine(Base, Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>A copy of out/ without the Data and State of earlier runs, so that the launcher's folder is a fresh data root.</summary>
    public static string Install()
    {
        var root = Temp();
        // Only the top-level files of out/ and everything under App are copied. Data, State and
        // any other subfolders stay behind.
        foreach (var file in Directory.GetFiles(Out).Concat(Directory.GetFiles(Path.Combine(Out, "App"), "*", SearchOption.AllDirectories)))
        {
            var target = Path.Combine(root, Path.GetRelativePath(Out, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        return root;
    }

    public static (int Code, string Output, string Error) Run(string program, string? input, params string[] args)
    {
        var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Closing input right after writing gives the program end-of-input. A null input therefore
        // means an empty, already-ended stream.
        process.StandardInput.Write(input ?? "");
        process.StandardInput.Close();
        // Stderr is drained in the background while stdout is read. If either pipe filled up
        // unread, the child would block and WaitForExit would never return.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    public static string Docx(string path, bool macros = false)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        // Each entry holds only "<x/>". The macro variant adds word/vbaProject.bin, which the
        // worker reports as a damaged DOCX.
        foreach (var name in macros ? new[] { "[Content_Types].xml", "word/document.xml", "word/vbaProject.bin" } : ["[Content_Types].xml", "word/document.xml"])
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write("<x/>");
        return path;
    }

    /// <summary>
    /// Lowercase hex, 64 characters, as used for cache folder names and manifest hashes.
    /// </summary>
    public static string Sha(string path) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant();

    /// <summary>The worker's cache of a one-page preview of the file; returns the page.</summary>
    public static string Cache(string cacheRoot, string docx)
    {
        // Layout is cacheRoot/word-emf-v1/<sha of docx>/. The manifest's Hash and each page's
        // Sha256 must match the files for the worker to reuse the cache.
        var folder = Directory.CreateDirectory(Path.Combine(cacheRoot, "word-emf-v1", Sha(docx))).FullName;
        var page = Path.Combine(folder, "page-001.png");
        File.WriteAllText(page, "page 1");
        var pages = new[] { new { File = "page-001.png", Width = 1, Height = 1, Sha256 = Sha(page) } };
        File.WriteAllText(Path.Combine(folder, "manifest.json"), JsonSerializer.Serialize(new { Hash = Sha(docx), WordVersion = "16.0", Pages = pages }));
        return page;
    }

    /// <summary>Runs every statement of the SQL; returns the first value that it selects.</summary>
    public static object? Sql(string database, string sql)
    {
        // Without pooling, the database file is released on dispose, so the test folder can be
        // deleted afterwards.
        using var connection = new SqliteConnection($"Data Source={database};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    /// <summary>
    /// A standard with an Archived and an Active revision (the Active one holding Data/Files/s1.docx), a Draft
    /// standard without a code, a form linked from both standard revisions, and two history entries.
    /// </summary>
    public static string Catalog(string root)
    {
        var database = Path.Combine(root, "Data", "catalog.db");
        // Opening and closing the store first gives the inserts below their tables.
        new CatalogStore(database).Dispose();
        // Values are positional, so they follow the table column order. The file hash of 64 'a'
        // characters is not the hash of any file written here.
        Sql(database, $"""
            INSERT INTO Documents VALUES('s1','Standard','Порядок закупок','СТО-01','СТО-01',NULL,NULL),
              ('s2','Standard','Учёт материалов',NULL,NULL,NULL,NULL),('f1','Form','Заявка на закупку','Ф-7',NULL,NULL,'Бланк');
            INSERT INTO Files VALUES('file1','Data/Files/s1.docx','{new string('a', 64)}',10);
            INSERT INTO Revisions VALUES('s1-old','s1',1,'ред. 1',NULL,'Archived',NULL,'2025-01-01'),
              ('s1-new','s1',2,'ред. 2','2026-01-01','Active','file1','2026-01-01'),
              ('s2-1','s2',1,NULL,NULL,'Draft',NULL,'2026-01-01'),('f1-1','f1',1,'ред. 3',NULL,'Active',NULL,'2026-01-01');
            INSERT INTO Links VALUES('l-new','s1-new','f1-1','п. 4.2','Заявку подают заранее',1,'ручная проверка'),
              ('l-old','s1-old','f1-1','п. 3.1','Заявку подают',1,'ручная проверка');
            INSERT INTO History VALUES('h2','2026-02-01T10:00:00Z','Опубликовано','s1-new',NULL,'Active','s1-new',NULL,NULL),
              ('h1','2026-01-01T10:00:00Z','Создано','s1-new',NULL,NULL,'s1-new','{new string('a', 64)}',NULL);
            """);
        return database;
    }
}

using System.Text.Json;
using StoNavigator.Core;
using static StoNavigator.Tests.Fixtures;

namespace StoNavigator.Tests;

public sealed class LauncherTests
{
    [Fact]
    public void WithoutAppFolderShowsMessageAndExits1()
    {
        var folder = Temp();
        // Only out/'s top-level files are copied, leaving the launcher without its App folder.
        foreach (var file in Directory.GetFiles(Out)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        var (code, _, error) = Run(Path.Combine(folder, "StoNavigator"), null);
        Assert.Equal(1, code);
        Assert.Contains("СТО Навигатор: Не найдена подпапка App.", error);
    }
}

public sealed class WordWorkerTests
{
    [Theory]
    [InlineData("note.txt", "preview", "DOCX повреждён", "InvalidDataException")]
    [InlineData("macros.docx", "view", "DOCX повреждён", "InvalidDataException")]
    [InlineData("missing.docx", "view", "Файл не найден", "FileNotFoundException")]
    [InlineData("plain.docx", "preview", "Не указана папка кэша.", "ArgumentException")]
    public void ErrorsEndWithJsonOnStderr(string name, string command, string message, string type)
    {
        var folder = Temp();
        File.WriteAllText(Path.Combine(folder, "note.txt"), "text");
        Docx(Path.Combine(folder, "macros.docx"), macros: true);
        Docx(Path.Combine(folder, "plain.docx"));
        // All three files exist in every case and the name picks one. missing.docx is never
        // created.
        var (code, _, error) = Run(Worker, null, command, Path.Combine(folder, name));
        Assert.Equal(1, code);
        var json = JsonDocument.Parse(error).RootElement;
        Assert.StartsWith(message, json.GetProperty("error").GetString());
        Assert.NotEmpty(json.GetProperty("detail").GetString()!);
        Assert.Equal(type, json.GetProperty("type").GetString());
    }

    [Fact]
    public void PreviewReusesAMatchingCacheAndRebuildsAnAlteredOne()
    {
        var folder = Temp();
        var docx = Docx(Path.Combine(folder, "a.docx"));
        var page = Cache(Path.Combine(folder, "cache"), docx);
        var (code, output, _) = Run(Worker, null, "preview", docx, Path.Combine(folder, "cache"));
        Assert.Equal(0, code);
        var json = JsonDocument.Parse(output).RootElement;
        Assert.True(json.GetProperty("reused").GetBoolean());
        Assert.Equal(Path.GetDirectoryName(page), json.GetProperty("directory").GetString());
        Assert.Equal("page-001.png", json.GetProperty("manifest").GetProperty("Pages")[0].GetProperty("File").GetString());

        // Changing the page breaks its Sha256 in the manifest, so the worker must rebuild.
        // Rebuilding needs Word, which this test expects to be absent.
        File.WriteAllText(page, "altered");
        var (rebuilt, _, error) = Run(Worker, null, "preview", docx, Path.Combine(folder, "cache"));
        Assert.Equal(1, rebuilt);
        Assert.StartsWith("Microsoft Word не установлен", JsonDocument.Parse(error).RootElement.GetProperty("error").GetString());
    }
}

public sealed class AppTests : IDisposable
{
    // Each test installs its own copy of out/, removed again when it ends.
    private readonly string root = Install();
    private string Launcher => Path.Combine(root, "StoNavigator");

    /// <summary>
    /// Each test starts with the seeded catalog in its own install's Data folder.
    /// </summary>
    public AppTests() => Catalog(root);

    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public void ReleaseCheckRunsTheCommands()
    {
        // The preview cache for s1.docx goes where "просмотр 2" is expected to find it, so its
        // page path appears in the output.
        var page = Cache(Path.Combine(root, "Data", "Previews"), Docx(Path.Combine(root, "Data", "Files", "s1.docx")));
        var check = Path.Combine(root, "check.txt");
        File.WriteAllText(check, "найти закупок\nпросмотр 2\nформы\nсвязи 1\nнайти порядок\nистория 2\nвыход\n");
        var (code, output, error) = Run(Launcher, null, "--check-release", check);
        Assert.True(code == 0, error);
        Assert.Contains("1. Ф-7 · Заявка на закупку — ред. 3 (Действует)", output);
        Assert.Contains("2. СТО-01 · Порядок закупок — ред. 2 (Действует)", output);
        Assert.Contains(page, output);
        // Only the link from the Active revision (ред. 2, п. 4.2) is expected here.
        Assert.Contains("СТО-01 · Порядок закупок\nРедакция: ред. 2 · п. 4.2\nЗаявку подают заранее\nПроверено · Источник: ручная проверка", output);
        // LocalTime follows this machine's time zone, so the expected text is computed the same
        // way.
        Assert.Contains($"{new HistoryEvent("", "2026-01-01T10:00:00Z", "", "", "", "", "", "", "").LocalTime} Создано", output);
    }

    [Theory]
    [InlineData("связи 9", "Нет строки с номером «9» в последнем списке.")]
    [InlineData("открыть 2", "Microsoft Word не установлен")]
    public void ReleaseCheckStopsAtAFailingCommand(string command, string message)
    {
        Docx(Path.Combine(root, "Data", "Files", "s1.docx"));
        var check = Path.Combine(root, "check.txt");
        File.WriteAllText(check, $"стандарты\n{command}\nстандарты\n");
        var (code, output, error) = Run(Launcher, null, "--check-release", check);
        Assert.Equal(1, code);
        Assert.Contains(message, error);
        // Exactly one numbered list means the failing command stopped the run before the second
        // "стандарты".
        Assert.Single(output.Split('\n'), line => line.StartsWith("1. "));
    }

    [Fact]
    public void OrdinaryStartReadsCommandsFromInput()
    {
        // "выход" ends reading, so the trailing "найти" never runs. "учет" in lowercase still has
        // to find "Учёт материалов".
        var (code, output, error) = Run(Launcher, "неясно\nнайти МАТЕРИАЛОВ учет\nвыход\nнайти\n");
        Assert.Equal(0, code);
        Assert.Contains("Неизвестная команда: неясно.", error);
        // A standard with no code and no revision label is shown with these placeholders.
        Assert.Contains("1. Без обозначения · Учёт материалов — не указано (Проект)", output);
        Assert.DoesNotContain("2. ", output);
    }
}

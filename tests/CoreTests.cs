using StoNavigator.Core;
using static StoNavigator.Tests.Fixtures;

namespace StoNavigator.Tests;

public sealed class WordClientTests
{
    [Fact]
    public async Task PreviewReturnsCachedPagesAndTakesTheLockBesideTheDataRoot()
    {
        var root = Temp();
        var data = Path.Combine(root, "Data");
        var docx = Docx(Path.Combine(root, "a.docx"));
        var page = Cache(Path.Combine(data, "Previews"), docx);
        Assert.Equal([page], await new WordClient(Worker, data).PreviewAsync(docx));
        Assert.True(File.Exists(Path.Combine(root, "State", "file-operations.lock")));
    }

    [Fact]
    public async Task WorkerErrorBecomesIOExceptionWithItsMessage()
    {
        var error = await Assert.ThrowsAsync<IOException>(() => new WordClient(Worker, Temp()).OpenAsync(Path.Combine(Temp(), "missing.docx")));
        Assert.Equal("Файл не найден. Проверьте путь к документу.", error.Message);
    }
}

public sealed class PortablePathsTests
{
    [Fact]
    public void ResolveKeepsPathsInsideTheRoot()
    {
        var parent = Temp();
        var root = Directory.CreateDirectory(Path.Combine(parent, "App")).FullName;
        Directory.CreateSymbolicLink(Path.Combine(root, "outside"), parent);
        var paths = new PortablePaths(root);
        Assert.Equal(Path.Combine(root, "Data", "a.docx"), paths.Resolve("Data/a.docx"));
        foreach (var path in new[] { Path.Combine(parent, "a.docx"), "C:a.docx", "../a.docx", "../AppX/a.docx", "outside/a.docx" })
            Assert.Throws<InvalidDataException>(() => paths.Resolve(path));
    }
}

public sealed class DisplayTests
{
    [Fact]
    public void LabelsFallBackAndFormat()
    {
        var row = new CatalogRow("d", DocumentKind.Form, "Заявка", null, null, null, "r", 1, null, null, (RevisionStatus)7, "", "", "", 0, 0);
        Assert.Equal("Без обозначения · Заявка", row.Label);
        Assert.Equal("Без обозначения · Заявка — не указано (Проект)", row.ToString());
        Assert.Equal("Архив", (row with { Status = RevisionStatus.Archived }).StatusLabel);
        var link = new ApplicationLink("l", "s", "f", "п. 1", "Цитата", true, "импорт", null, null, null, "Заявка", null, false);
        Assert.Equal("Требует проверки", link.VerificationLabel);
        Assert.Equal("Без обозначения · \nРедакция: не указано · п. 1\nЦитата\nТребует проверки · Источник: импорт", link.Display);
        Assert.Equal("вчера", new HistoryEvent("h", "вчера", "", "", "", "", "", "", "").LocalTime);
    }
}

/*
 * A command-line helper that checks a DOCX file and then either renders its pages as PNG previews
 * or opens it in desktop Word through COM automation. Main validates the arguments and the file,
 * computes the file's SHA-256, then calls Preview or Open. Preview reuses or builds a cache folder
 * keyed by that hash. It renders into a temporary folder and moves the finished folder into place.
 * Results go to standard output as JSON, and any failure becomes a JSON error on standard error
 * with exit code 1.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace StoNavigator.Word;

internal static class Program
{
    /// <summary>
    /// Word automation through COM runs on a single-threaded apartment, so the entry thread is
    /// marked STA.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            if (args.Length < 2) throw new ArgumentException("preview|view|edit файл.docx [папка кэша]");
            var command = args[0];
            var document = Path.GetFullPath(args[1]);
            if (command is not ("preview" or "view" or "edit")) throw new ArgumentException("Неизвестная команда.");
            Validate(document);
            var hash = Hash(document);
            if (command == "preview")
            {
                // Preview needs a cache folder and may take a fourth argument, the path of a
                // cancel-signal file; any other argument count is rejected.
                if (args.Length is < 3 or > 4) throw new ArgumentException("Не указана папка кэша.");
                Console.WriteLine(JsonSerializer.Serialize(Preview(
                    document,
                    Path.GetFullPath(args[2]),
                    hash,
                    args.Length == 4 ? Path.GetFullPath(args[3]) : null)));
            }
            else
            {
                // The "view" command opens the file read-only, and "edit" opens it writable.
                Open(document, command == "view");
            }
            return 0;
        }
        catch (Exception exception)
        {
            // The order of tests matters: FileNotFoundException and DirectoryNotFoundException
            // derive from IOException, so they must be matched before the general IO case.
            // Anything unmatched, such as a malformed cached manifest, falls through to the raw
            // exception message.
            var message = exception is OperationCanceledException
                ? "Предпросмотр отменён."
                : exception is FileNotFoundException or DirectoryNotFoundException
                ? "Файл не найден. Проверьте путь к документу."
                : exception is UnauthorizedAccessException
                    ? "Нет доступа к файлу или папке предпросмотра."
                    : exception is InvalidDataException
                        ? "DOCX повреждён, защищён или имеет неподдерживаемую структуру. Проверьте его в Word."
                        : exception is IOException
                            ? "Файл занят или недоступен. Сохраните и закройте его в Word, затем повторите."
                            : exception is COMException
                                ? "Word не выполнил операцию. Проверьте открытые диалоги Word и повторите."
                                : exception.Message;
            // The friendly message and the original exception text and type are both reported, so
            // the caller can show one and log the other.
            Console.Error.WriteLine(JsonSerializer.Serialize(new
                {
                    ok = false,
                    error = message,
                    detail = exception.Message,
                    type = exception.GetType().Name
                }));
            return 1;
        }
    }
    /// <summary>
    /// Returns the SHA-256 of the file's contents as 64 lowercase hex characters. This value is the
    /// cache key and also the checksum of each page image.
    /// </summary>
    internal static string Hash(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Opening the file with FileShare.None fails with an IOException when another process, such as
    /// Word, still holds it open. That exception maps to the "file busy" message.
    /// </summary>
    private static void Validate(string path)
    {
        if (!string.Equals(Path.GetExtension(path), ".docx", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Поддерживаются только DOCX.");
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
        // A DOCX is a ZIP package, and both the main document part and the content-types part must
        // exist in it.
        if (archive.GetEntry("word/document.xml") is null || archive.GetEntry("[Content_Types].xml") is null)
            throw new InvalidDataException("Файл не является исправным DOCX или защищён паролем.");
        // A VBA project part marks a macro-enabled package, which is rejected even when the
        // extension is .docx.
        if (archive.GetEntry("word/vbaProject.bin") is not null)
            throw new InvalidDataException("Документы с макросами не поддерживаются.");
    }

    /// <summary>
    /// Creates Word by late binding through its ProgID. The type lookup returns null when Word is
    /// not registered.
    /// </summary>
    private static object CreateWord()
    {
        var type = Type.GetTypeFromProgID("Word.Application")
            ?? throw new InvalidOperationException("Microsoft Word не установлен. Установите настольный Word.");
        return Activator.CreateInstance(type) ?? throw new InvalidOperationException("Не удалось запустить Word.");
    }

    /// <summary>
    /// Drops every runtime reference to the COM object, so Word is not kept alive by leftover
    /// wrappers.
    /// </summary>
    private static void Release(object? value)
    {
        if (value is not null && Marshal.IsComObject(value)) Marshal.FinalReleaseComObject(value);
    }

    private static void Open(string path, bool readOnly)
    {
        dynamic? word = null;
        dynamic? documents = null;
        dynamic? document = null;
        var completed = false;
        try
        {
            word = CreateWord();
            documents = word.Documents;
            document = documents.Open(
                FileName: path,
                ConfirmConversions: false,
                ReadOnly: readOnly,
                AddToRecentFiles: false,
                Visible: true,
                OpenAndRepair: false,
                NoEncodingDialog: true);
            // Word is made visible and the document is activated so the user can work in it. On
            // success both stay open after the references are released.
            word.Visible = true;
            document.Activate();
            Console.WriteLine(JsonSerializer.Serialize(new
            {
                ok = true,
                readOnly = (bool)document.ReadOnly,
                version = (string)word.Version
            }));
            completed = true;
        }
        finally
        {
            // Any failure to open closes only the document that this command opened.
            if (!completed && word != null)
            {
                if (document != null) document.Close(SaveChanges: 0);
                // Word is quit only when it holds no documents at all, so other documents open in
                // the same instance are left alone.
                if (documents != null && documents.Count == 0) word.Quit(SaveChanges: 0);
            }

            Release(document);
            Release(documents);
            Release(word);
        }
    }

    private sealed record PreviewPage(string File, int Width, int Height, string Sha256);
    /// <summary>
    /// Serialized as manifest.json in the cache folder. Hash ties it to the source file, and each
    /// page's Sha256 lets a later run verify the PNG on disk.
    /// </summary>
    private sealed record PreviewManifest(string Hash, string WordVersion, List<PreviewPage> Pages);

    private static object Preview(string path, string cacheRoot, string hash, string? cancelFile)
    {
        // Cancellation is signalled by the existence of a file. It is polled between the slow
        // steps: before caching, after repagination, before each page and before publishing.
        void ThrowIfCancelled()
        {
            if (cancelFile is not null && File.Exists(cancelFile)) throw new OperationCanceledException();
        }

        ThrowIfCancelled();
        // The cache folder is named by content hash under a versioned subfolder, so an unchanged
        // file maps to the same folder.
        var target = Path.Combine(cacheRoot, "word-emf-v1", hash);
        var manifestPath = Path.Combine(target, "manifest.json");
        if (File.Exists(manifestPath))
        {
            var cached = JsonSerializer.Deserialize<PreviewManifest>(File.ReadAllText(manifestPath));
            // A cached result is reused only if the manifest's hash matches and it lists at least
            // one page. Every page name must also be a bare file name that exists and whose
            // current hash equals the recorded one. Otherwise the preview is rebuilt.
            if (cached is not null && cached.Hash == hash && cached.Pages.Count > 0 && cached.Pages.All(p =>
                    Path.GetFileName(p.File) == p.File &&
                    File.Exists(Path.Combine(target, p.File)) &&
                    Hash(Path.Combine(target, p.File)) == p.Sha256))
            {
                return new { ok = true, reused = true, directory = target, manifest = cached };
            }
        }

        Directory.CreateDirectory(cacheRoot);
        // The working folder is created inside the cache root, so the final Directory.Move stays
        // on one volume. It has a random name so concurrent runs do not collide.
        var pending = Path.Combine(cacheRoot, ".pending-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(pending);
        dynamic? word = null, documents = null, document = null, window = null, view = null, panes = null, pane = null, pages = null;
        try
        {
            word = CreateWord();
            word.Visible = false;
            // Zero is wdAlertsNone, which keeps hidden Word from showing alert dialogs that would
            // block automation.
            word.DisplayAlerts = 0;
            documents = word.Documents;
            document = documents.Open(
                FileName: path,
                ConfirmConversions: false,
                ReadOnly: true,
                AddToRecentFiles: false,
                Visible: false,
                OpenAndRepair: false,
                NoEncodingDialog: true,
                // Deliberately wrong passwords: a password-protected file fails to open instead of asking for a password.
                PasswordDocument: Guid.NewGuid().ToString(),
                WritePasswordDocument: Guid.NewGuid().ToString());
            // -1 is wdNoProtection. Any editing or form protection stops the preview.
            if ((int)document.ProtectionType != -1)
                throw new InvalidDataException("Документ защищён. Откройте его в Word для проверки.");
            // Repagination makes the page layout current before pages are counted and rendered.
            document.Repaginate();
            ThrowIfCancelled();
            window = document.ActiveWindow;
            view = window.View;
            // The Pages collection of a pane reflects printed pages in print layout view.
            view.Type = 3; // wdPrintView
            panes = window.Panes;
            pane = panes.Item(1);
            pages = pane.Pages;
            int count = pages.Count;
            int repeated = document.ComputeStatistics(2); // wdStatisticPages
            // The pane's page count is checked against Word's own page statistic, so a preview
            // with missing or extra pages is never produced.
            if (count < 1 || count != repeated)
                throw new InvalidDataException($"Word вернул {count} страниц вместо {repeated}.");
            var manifest = new PreviewManifest(hash, (string)word.Version, new());
            // Word collections are 1-based, so pages run from 1 to count.
            for (var i = 1; i <= count; i++)
            {
                ThrowIfCancelled();
                dynamic? page = null;
                try
                {
                    page = pages.Item(i);
                    var bytes = (byte[])page.EnhMetaFileBits;
                    using var memory = new MemoryStream(bytes);
                    using var metafile = new Metafile(memory);
                    // The metafile size is converted to 144 dpi. For example, a 816-pixel-wide
                    // metafile at 96 dpi gives 816 × 144 / 96 = 1224 pixels. The result is never
                    // below 1.
                    var width = Math.Max(1, (int)Math.Round(metafile.Width * 144f / metafile.HorizontalResolution));
                    var height = Math.Max(1, (int)Math.Round(metafile.Height * 144f / metafile.VerticalResolution));
                    // 12000 px at 144 dpi. With the resolution converted correctly nothing is cropped or
                    // scaled artificially; the limit only guards against extreme data.
                    if (width > 12000 || height > 12000)
                        throw new InvalidDataException("Размер страницы превышает допустимый.");
                    using var bitmap = new Bitmap(width, height);
                    bitmap.SetResolution(144, 144);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        // The page is drawn over white, so areas the metafile leaves unpainted are
                        // not transparent in the PNG.
                        graphics.Clear(Color.White);
                        graphics.DrawImage(metafile, new Rectangle(0, 0, width, height));
                    }
                    // Three-digit padding keeps names sorting in page order up to 999, for example
                    // page-007.png. Page 1000 becomes page-1000.png.
                    var file = $"page-{i:D3}.png";
                    var output = Path.Combine(pending, file);
                    bitmap.Save(output, ImageFormat.Png);
                    manifest.Pages.Add(new PreviewPage(file, width, height, Hash(output)));
                }
                finally
                {
                    // Each page's COM wrapper is released inside the loop rather than held until
                    // the end.
                    Release(page);
                }
            }

            ThrowIfCancelled();
            // The source is hashed again, so pages rendered from a file that changed mid-run are
            // not stored under the old hash.
            if (Hash(path) != hash) throw new IOException("Документ изменился во время построения предпросмотра.");
            // The manifest is written only after every page is saved, so a folder that contains it
            // is complete.
            File.WriteAllText(Path.Combine(pending, "manifest.json"), JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true }));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            if (Directory.Exists(target))
                Directory.Move(target, target + ".invalid-" + Guid.NewGuid().ToString("N"));
            Directory.Move(pending, target);
            return new { ok = true, reused = false, directory = target, manifest };
        }
        finally
        {
            // Child COM objects are released before the document is closed. The nested finally
            // blocks make sure every release still runs if Close or Quit throws.
            Release(pages);
            Release(pane);
            Release(panes);
            Release(view);
            Release(window);
            try
            {
                if (document != null) document.Close(SaveChanges: 0);
            }
            finally
            {
                Release(document);
                try
                {
                    if (word != null && documents != null && documents.Count == 0) word.Quit(SaveChanges: 0);
                }
                finally
                {
                    Release(documents);
                    Release(word);
                }
            }
            // After a successful run the working folder has already been moved to the target. It
            // remains here only after a failure or cancellation, and is then removed with its
            // partial pages.
            if (Directory.Exists(pending)) Directory.Delete(pending, true);
        }
    }
}

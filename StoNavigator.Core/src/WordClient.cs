/*
 * Runs an external Word worker process with command-line arguments and reads its output.
 * PreviewAsync opens a shared lock file under State, passes a cancel-signal file path to the
 * worker, and parses the JSON report into full page file paths. OpenAsync only asks for view or
 * edit mode. A nonzero exit code becomes an IOException with the worker's error text.
 */
using System.Diagnostics;
using System.Text.Json;

namespace StoNavigator.Core;

public sealed class WordClient(string workerPath, string dataRoot)
{
    public async Task<IReadOnlyList<string>> PreviewAsync(string docx, CancellationToken cancellation = default)
    {
        // State sits in the parent folder of dataRoot, not inside it.
        var root = Path.GetDirectoryName(dataRoot)!;
        var stateDirectory = Path.Combine(root, "State");
        Directory.CreateDirectory(stateDirectory);
        using var lockFile = new FileStream(Path.Combine(stateDirectory, "file-operations.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        var work = Path.Combine(dataRoot, "Work");
        Directory.CreateDirectory(work);
        var signal = Path.Combine(work, $"{Guid.NewGuid():N}.cancel");
        // Cancellation does not stop the process; it writes the signal file whose path is passed
        // to the worker.
        using var registration = cancellation.Register(() => File.WriteAllText(signal, "cancel"));
        try
        {
            var report = await RunAsync("preview", docx, Path.Combine(dataRoot, "Previews"), signal);
            // Even after a successful run, a cancelled request throws instead of returning pages.
            cancellation.ThrowIfCancellationRequested();
            using var json = JsonDocument.Parse(report);
            var directory = json.RootElement.GetProperty("directory").GetString()!;
            return json.RootElement.GetProperty("manifest").GetProperty("Pages").EnumerateArray()
                .Select(p => Path.Combine(directory, p.GetProperty("File").GetString()!)).ToList();
        }
        finally { if (File.Exists(signal)) File.Delete(signal); }
    }
    public Task<string> OpenAsync(string path, bool edit = false) => RunAsync(edit ? "edit" : "view", path);
    private async Task<string> RunAsync(params string[] args)
    {
        var start = new ProcessStartInfo(workerPath) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) start.ArgumentList.Add(a);
        using var process = Process.Start(start) ?? throw new IOException("Не удалось запустить службу Word.");
        // Both streams are read concurrently before waiting, so a full pipe buffer cannot block
        // the worker.
        var stdout = process.StandardOutput.ReadToEndAsync();
        var stderr = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        var output = await stdout; var error = await stderr;
        if (process.ExitCode != 0)
        {
            // Uses the "error" property when stderr is JSON, and otherwise keeps the raw stderr
            // text.
            var message = error; try { using var json = JsonDocument.Parse(error); message = json.RootElement.GetProperty("error").GetString() ?? error; } catch (JsonException) { }
            throw new IOException(message);
        }
        return output;
    }
}

/*
 * Starts App\StoNavigator.App.exe from the folder holding the running executable, builds its
 * arguments from this process's command line, waits for it to exit and returns its exit code. Any
 * exception is shown in an error message box, and the method then returns 1.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

internal static class Program
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBox(nint owner, string text, string title, uint type);

    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            var dataRoot = Path.GetDirectoryName(Environment.ProcessPath)!;
            var app = Path.Combine(dataRoot, "App", "StoNavigator.App.exe");
            if (!File.Exists(app)) throw new FileNotFoundException("Не найдена подпапка App. Распакуйте и переносите всю папку программы вместе с EXE.");
            var start = new ProcessStartInfo(app) { UseShellExecute = false, WorkingDirectory = dataRoot, CreateNoWindow = true };
            // No arguments sends --data-root with the folder. Exactly "--check-release path"
            // becomes --ui-check with the folder and the path. Any other input is forwarded
            // unchanged.
            if (args.Length == 0)
            {
                start.ArgumentList.Add("--data-root");
                start.ArgumentList.Add(dataRoot);
            }
            else if (args.Length == 2 && args[0] == "--check-release")
            {
                start.ArgumentList.Add("--ui-check");
                start.ArgumentList.Add(dataRoot);
                // The path is resolved against this process's current directory, because the child
                // runs in the data folder.
                start.ArgumentList.Add(Path.GetFullPath(args[1]));
            }
            else foreach (var arg in args) start.ArgumentList.Add(arg);
            var process = Process.Start(start) ?? throw new IOException("Не удалось запустить СТО Навигатор.");
            using (process)
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
        catch (Exception exc)
        {
            // 0x10 shows the standard error icon with an OK button.
            MessageBox(0, exc.Message, "СТО Навигатор", 0x10);
            return 1;
        }
    }
}

/*
 * Maps relative paths onto a fixed root folder. It rejects rooted or colon-bearing input, any
 * result that escapes the root, and any existing path component that is a reparse point.
 */
namespace StoNavigator.Core;

public sealed class PortablePaths
{
    public PortablePaths(string root) => Root = Path.GetFullPath(root);
    public string Root { get; }
    public static PortablePaths Installed => new(AppContext.BaseDirectory);
    public string Resolve(string relative)
    {
        // A colon would name a drive or an alternate data stream, so any colon is refused.
        if (Path.IsPathRooted(relative) || relative.Contains(':')) throw new InvalidDataException("Требуется относительный путь без имени диска или потока.");
        var full = Path.GetFullPath(Path.Combine(Root, relative));
        // The added separator stops a sibling such as Root plus "X" from passing the prefix test,
        // and the comparison ignores case.
        if (!full.StartsWith(Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Путь выходит за пределы папки приложения.");
        // Walks from the target up through its parents while they are at least as long as Root, so
        // Root itself is checked too; parts that don't exist yet are skipped.
        for (var current = full; current is not null && current.Length >= Root.Length; current = Path.GetDirectoryName(current))
        {
            if ((File.Exists(current) || Directory.Exists(current)) && (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                throw new InvalidDataException("Ссылки на внешние папки в хранилище не поддерживаются.");
        }
        return full;
    }
}

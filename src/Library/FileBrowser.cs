namespace Yacplayer.Library;

/// <summary>Finds the audio files the player lists and queues.</summary>
public static class FileBrowser
{
    private static readonly HashSet<string> AudioExtensions = new(StringComparer.OrdinalIgnoreCase)
        { ".wav", ".mp3", ".m4a", ".aac", ".wma", ".flac" };

    private static bool IsAudio(string path) => AudioExtensions.Contains(System.IO.Path.GetExtension(path));

    /// <summary>
    /// A file gives itself when it is audio; a folder gives its audio files sorted by path. Reparse
    /// points (symbolic links, junctions) and folders that cannot be read are skipped.
    /// </summary>
    public static IEnumerable<string> Scan(string path, bool recursive)
    {
        path = System.IO.Path.GetFullPath(path);
        if (File.Exists(path)) return IsAudio(path) ? [path] : [];
        // EnumerationOptions skips folders that cannot be read by default.
        var options = new EnumerationOptions { RecurseSubdirectories = recursive, AttributesToSkip = FileAttributes.ReparsePoint };
        return Directory.EnumerateFiles(path, "*", options).Where(IsAudio).Order(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The browser rows for one folder: its subfolders, then its audio files, each sorted by name.
    /// Throws when the folder cannot be listed.
    /// </summary>
    public static Task<IReadOnlyList<BrowserEntry>> EnumerateAsync(string path, CancellationToken ct)
        => Task.Run<IReadOnlyList<BrowserEntry>>(() =>
            Directory.EnumerateDirectories(path).Order(StringComparer.OrdinalIgnoreCase)
                .Select(folder => new BrowserEntry(folder, true))
                .Concat(Directory.EnumerateFiles(path).Where(IsAudio).Order(StringComparer.OrdinalIgnoreCase)
                    .Select(file => new BrowserEntry(file, false)))
                .ToArray(), ct);
}

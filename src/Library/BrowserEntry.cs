namespace Yacplayer.Library;

/// <summary>One row of the file browser: a folder, a drive root or an audio file.</summary>
public sealed record BrowserEntry(string Path, bool IsDirectory);

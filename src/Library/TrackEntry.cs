namespace Yacplayer.Library;

/// <summary>
/// One queued file. Title is the file name without its extension; Artist stays null, since no tags
/// are read.
/// </summary>
public sealed record TrackEntry(string Path)
{
    public string Title { get; } = System.IO.Path.GetFileNameWithoutExtension(Path);
    public string? Artist => null;
}

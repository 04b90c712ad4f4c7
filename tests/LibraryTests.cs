/*
 * Tests the playlist's navigation rules and the file browser's scans. Queue builds tracks whose
 * titles are their indexes, so each assertion reads a position straight from a title. Next,
 * Previous, Play and Remove return the track that becomes current, or null when playback should
 * end; Next(false) acts as the N key.
 */
using Yacplayer.Library;

namespace Yacplayer.Tests;

public class LibraryTests
{
    private static Playlist Queue(int count, RepeatMode repeat = RepeatMode.Off)
    {
        var playlist = new Playlist();
        playlist.AddRange(Enumerable.Range(0, count).Select(i => new TrackEntry($"/music/{i}.wav")));
        playlist.SetRepeat(repeat);
        return playlist;
    }

    [Fact]
    public void NextFollowsTheRepeatMode()
    {
        var off = Queue(2);
        // With nothing playing the first Next starts at 0; past the last track it returns null but
        // leaves CurrentIndex on 1.
        Assert.Equal("0", off.Next(true)?.Title);
        Assert.Equal("1", off.Next(true)?.Title);
        Assert.Null(off.Next(true));
        Assert.Equal(1, off.CurrentIndex);

        var all = Queue(2, RepeatMode.All);
        all.Play(1);
        // Repeat All wraps from the last track back to 0.
        Assert.Equal("0", all.Next(true)?.Title);

        var one = Queue(2, RepeatMode.One);
        one.Play(1);
        // Repeat One replays the current track when it ends.
        Assert.Equal("1", one.Next(true)?.Title);
        // The N key is not held by Repeat One; past the last track it ends as with Off.
        Assert.Null(one.Next(false));
        one.Play(0);
        Assert.Equal("1", one.Next(false)?.Title);
        // The selection moves to the track that Next makes current.
        Assert.Equal(1, one.SelectedIndex);
    }

    [Fact]
    public void PreviousBeforeTheFirstWrapsOnlyWithRepeatAll()
    {
        var off = Queue(3);
        off.Play(0);
        Assert.Null(off.Previous());
        var all = Queue(3, RepeatMode.All);
        all.Play(0);
        // Wrapping back from 0 lands on the last track, after which Previous steps down normally.
        Assert.Equal("2", all.Previous()?.Title);
        Assert.Equal("1", all.Previous()?.Title);
    }

    [Fact]
    public void ShuffleBringsEveryTrackOncePerPass()
    {
        var playlist = Queue(20);
        playlist.Play(5);
        // Shuffle starts mid-list and a track is added after it, so one pass must still bring the
        // late track and the one already playing, none twice: 21 distinct titles in 21 plays.
        playlist.ToggleShuffle();
        playlist.Add(new TrackEntry("/music/added.wav"));
        var played = new List<string> { playlist.Items[5].Title };
        while (playlist.Next(true) is { } next) played.Add(next.Title);
        Assert.Equal(21, played.Distinct().Count());
        Assert.Equal(21, played.Count);
    }

    [Fact]
    public void RemoveReturnsTheTrackThatIsCurrentAfterwards()
    {
        var playlist = Queue(4);
        // With nothing playing, removing "0" returns null and leaves 1, 2, 3.
        Assert.Null(playlist.Remove(0));
        playlist.Play(1);
        // Play(1) is "2"; removing "1" before it shifts the current index to 0 and returns the
        // same track.
        Assert.Equal("2", playlist.Remove(0)?.Title);
        Assert.Equal(0, playlist.CurrentIndex);
        // Removing the current track makes the next one, "3", current at the same index.
        Assert.Equal("3", playlist.Remove(0)?.Title);
        // Emptying the list clears the current index, yet the selection stays at 0, and Play on an
        // empty list returns null.
        Assert.Null(playlist.Remove(0));
        Assert.Null(playlist.CurrentIndex);
        Assert.Equal(0, playlist.SelectedIndex);
        Assert.Null(playlist.Play(1));
    }

    [Fact]
    public async Task ScanFiltersSortsRecursesAndSkipsSymbolicLinks()
    {
        var folder = TestFiles.NewFolder();
        foreach (var name in new[] { "b.WAV", "a.mp3", "notes.txt", "sub/c.flac", "sub/deeper/d.m4a" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name))!);
            File.WriteAllText(Path.Combine(folder, name), "");
        }
        // The link points at sub, yet the recursive scan lists c.flac and d.m4a only once, so the
        // link is not followed.
        Directory.CreateSymbolicLink(Path.Combine(folder, "link"), Path.Combine(folder, "sub"));
        string[] Names(IEnumerable<string> paths) => paths.Select(path => Path.GetRelativePath(folder, path)).ToArray();

        // Extensions match regardless of case, notes.txt is skipped and results are sorted by
        // name; a file path yields itself only when it is audio.
        Assert.Equal(["a.mp3", "b.WAV"], Names(FileBrowser.Scan(folder, false)));
        Assert.Equal(["a.mp3", "b.WAV", "sub/c.flac", "sub/deeper/d.m4a"], Names(FileBrowser.Scan(folder, true)));
        Assert.Equal(["a.mp3"], Names(FileBrowser.Scan(Path.Combine(folder, "a.mp3"), true)));
        Assert.Empty(FileBrowser.Scan(Path.Combine(folder, "notes.txt"), true));

        // Folders, links to folders included, come before files, each group sorted by name, and
        // non-audio files are left out.
        var rows = await FileBrowser.EnumerateAsync(folder, CancellationToken.None);
        Assert.Equal([("link", true), ("sub", true), ("a.mp3", false), ("b.WAV", false)],
            rows.Select(row => (Path.GetFileName(row.Path), row.IsDirectory)));
    }
}

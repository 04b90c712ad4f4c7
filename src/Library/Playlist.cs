namespace Yacplayer.Library;

/// <summary>
/// The queue, the current and selected rows, and the play order that Next and Previous follow: the
/// queue order, or with Shuffle on a random order in which each track comes once per pass.
/// </summary>
public sealed class Playlist
{
    private readonly List<TrackEntry> _items = new();
    /// <summary>Queue indexes in play order.</summary>
    private List<int> _order = new();

    public IReadOnlyList<TrackEntry> Items => _items;
    /// <summary>The track that plays; null before any.</summary>
    public int? CurrentIndex { get; private set; }
    public int SelectedIndex { get; private set; }
    public bool Shuffle { get; private set; }
    public RepeatMode Repeat { get; private set; }

    private TrackEntry? Current => CurrentIndex is { } index ? _items[index] : null;

    public void Add(TrackEntry track)
    {
        _items.Add(track);
        // While shuffled, a new track lands at a random place still ahead in this pass.
        var ahead = CurrentIndex is { } current ? _order.IndexOf(current) + 1 : 0;
        _order.Insert(Shuffle ? Random.Shared.Next(ahead, _order.Count + 1) : _order.Count, _items.Count - 1);
    }

    public void AddRange(IEnumerable<TrackEntry> tracks)
    {
        foreach (var track in tracks) Add(track);
    }

    /// <summary>Keeps the selection inside the queue, 0 when it is empty.</summary>
    public void Select(int index) => SelectedIndex = Math.Clamp(index, 0, Math.Max(0, _items.Count - 1));

    /// <summary>Makes a row current and selected; outside the queue nothing changes.</summary>
    public TrackEntry? Play(int index)
    {
        if ((uint)index >= (uint)_items.Count) return null;
        CurrentIndex = SelectedIndex = index;
        return _items[index];
    }

    /// <summary>
    /// Automatic is the end of a track, where Repeat One plays the same track again. Past the last
    /// track Repeat All starts over; otherwise there is no next track.
    /// </summary>
    public TrackEntry? Next(bool automatic)
    {
        if (automatic && Repeat == RepeatMode.One && CurrentIndex is { } current) return Play(current);
        var position = CurrentIndex is { } index ? _order.IndexOf(index) + 1 : 0;
        if (position >= _order.Count && Repeat == RepeatMode.All) position = 0;
        return position < _order.Count ? Play(_order[position]) : null;
    }

    /// <summary>Before the first track Repeat All wraps to the last; otherwise null.</summary>
    public TrackEntry? Previous()
    {
        var position = (CurrentIndex is { } index ? _order.IndexOf(index) : 0) - 1;
        if (position < 0 && Repeat == RepeatMode.All) position = _order.Count - 1;
        return position >= 0 ? Play(_order[position]) : null;
    }

    /// <summary>
    /// Takes a row out of the queue (never the file) and returns the track that is current
    /// afterwards. When the current row goes, the row that takes its place becomes current, or none.
    /// </summary>
    public TrackEntry? Remove(int index)
    {
        if ((uint)index >= (uint)_items.Count) return Current;
        _items.RemoveAt(index);
        _order.Remove(index);
        for (var i = 0; i < _order.Count; i++) if (_order[i] > index) _order[i]--;
        if (CurrentIndex > index) CurrentIndex--;
        else if (CurrentIndex == index && index >= _items.Count) CurrentIndex = null;
        Select(SelectedIndex);
        return Current;
    }

    public void ToggleShuffle()
    {
        Shuffle = !Shuffle;
        _order = Enumerable.Range(0, _items.Count).OrderBy(index => Shuffle ? Random.Shared.Next() : index).ToList();
        // A shuffled pass starts at the playing track, so every other track still comes once.
        if (Shuffle && CurrentIndex is { } current) { _order.Remove(current); _order.Insert(0, current); }
    }

    public void SetRepeat(RepeatMode mode) => Repeat = mode;
}

namespace Yacplayer.Audio;

/// <summary>Bounded mono float buffer; audio and UI threads never share a lock.</summary>
public sealed class SampleRingBuffer
{
    private readonly float[] _data;
    /// <summary>
    /// These are absolute sample counters, not slot indexes; a slot is counter % Capacity.
    /// </summary>
    private long _write;
    private long _read;

    public SampleRingBuffer(int capacity)
    {
        // At least 2 slots are required.
        if (capacity < 2) throw new ArgumentOutOfRangeException(nameof(capacity));
        _data = new float[capacity];
    }

    public int Capacity => _data.Length;
    public int Count => (int)Math.Min(Capacity, Math.Max(0, Volatile.Read(ref _write) - Volatile.Read(ref _read)));

    public void Write(ReadOnlySpan<float> values)
    {
        var write = _write;
        var minimum = write + values.Length - Capacity;
        // When the writer laps the reader, unread old samples are dropped before their slots are
        // overwritten. With capacity 4, six writes move _read from 0 to 2.
        for (var read = Volatile.Read(ref _read); read < minimum; read = Volatile.Read(ref _read))
            if (Interlocked.CompareExchange(ref _read, minimum, read) == read) break;
        foreach (var value in values) _data[(int)(write++ % Capacity)] = value;
        Volatile.Write(ref _write, write);
    }

    public int Read(Span<float> destination)
    {
        while (true)
        {
            var read = Volatile.Read(ref _read);
            var count = (int)Math.Min(destination.Length, Math.Max(0, Volatile.Read(ref _write) - read));
            for (var i = 0; i < count; i++) destination[i] = _data[(int)((read + i) % Capacity)];
            // A moved _read means the writer dropped these samples and may have overwritten the copy.
            if (Interlocked.CompareExchange(ref _read, read + count, read) == read) return count;
        }
    }

    /// <summary>
    /// Discards everything unread, so the next Read returns only newer samples.
    /// </summary>
    public void Reset() => Volatile.Write(ref _read, Volatile.Read(ref _write));
}

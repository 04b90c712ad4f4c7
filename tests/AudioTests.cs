/*
 * Exercises the playback engine against short generated WAV files, and the sample ring and tap
 * that feed the visualizer. Each engine test builds its own engine over a fresh ring and reads
 * state only through Snapshot.
 */
using System.Runtime.InteropServices;
using NAudio.Wave;
using Yacplayer.Audio;
using PlaybackState = Yacplayer.Audio.PlaybackState;

namespace Yacplayer.Tests;

public class AudioTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder and same-named files
    /// never collide.
    /// </summary>
    private readonly string _folder = TestFiles.NewFolder();

    [Fact]
    public void EngineOpensPausesResumesAndStopsWithoutEnded()
    {
        using var engine = new AudioEngine(new SampleRingBuffer(4096));
        var ended = 0;
        engine.Ended += () => ended++;
        engine.Open(TestFiles.Wav(_folder, "tone.wav", 2));
        // The 22050 Hz and two channels come from TestFiles.Wav, so the snapshot reports the
        // file's own format.
        Assert.True(engine.Snapshot is { State: PlaybackState.Playing, SampleRate: 22050, Channels: 2 });
        engine.TogglePause();
        Assert.Equal(PlaybackState.Paused, engine.Snapshot.State);
        engine.TogglePause();
        Assert.Equal(PlaybackState.Playing, engine.Snapshot.State);
        // The first sleep lets playback run before Stop; the second gives a late Ended time to
        // fire, and a manual stop must raise none.
        Thread.Sleep(100);
        engine.Stop();
        Assert.True(engine.Snapshot is { State: PlaybackState.Stopped, Position.Ticks: 0 });
        Thread.Sleep(100);
        Assert.Equal(0, ended);
    }

    [Fact]
    public void EngineRaisesEndedOnceAtTheEndOfTheFile()
    {
        using var engine = new AudioEngine(new SampleRingBuffer(4096));
        var ended = 0;
        // The handler may run on another thread, hence Interlocked here and Volatile.Read below.
        engine.Ended += () => Interlocked.Increment(ref ended);
        engine.Open(TestFiles.Wav(_folder, "short.wav", 0.2));
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref ended) > 0, 5000));
        // The extra wait would catch a second Ended raised after the first.
        Thread.Sleep(200);
        Assert.Equal(1, ended);
        Assert.Equal(PlaybackState.Stopped, engine.Snapshot.State);
    }

    [Fact]
    public void EngineSeekClampsToTheFile()
    {
        using var engine = new AudioEngine(new SampleRingBuffer(4096));
        engine.Open(TestFiles.Wav(_folder, "tone.wav", 2));
        // Pausing keeps the position still between each Seek and its check.
        engine.TogglePause();
        engine.Seek(-10);
        Assert.Equal(TimeSpan.Zero, engine.Snapshot.Position);
        // Seeking 10 s into a 2 s file must land within 1 ms of the end.
        engine.Seek(10);
        Assert.InRange((engine.Snapshot.Duration - engine.Snapshot.Position).TotalMilliseconds, 0, 1);
    }

    [Fact]
    public void EngineReportsAFileThatIsNotAudio()
    {
        using var engine = new AudioEngine(new SampleRingBuffer(4096));
        string? error = null;
        engine.Error += message => error = message;
        var path = Path.Combine(_folder, "text.wav");
        File.WriteAllText(path, "not audio");
        engine.Open(path);
        Assert.StartsWith("Cannot play text.wav: ", error);
        Assert.True(engine.Snapshot is { State: PlaybackState.Stopped, Path: null });
    }

    [Fact]
    public void RingDropsUnreadSamplesWhenLappedAndResetDiscardsTheRest()
    {
        var ring = new SampleRingBuffer(4);
        // Six samples into four slots: 0 and 1 are overwritten, so the read returns 2 through 5
        // even with room for eight.
        ring.Write([0, 1, 2, 3, 4, 5]);
        var read = new float[8];
        Assert.Equal(4, ring.Read(read));
        Assert.Equal([2f, 3, 4, 5], read[..4]);
        ring.Write([6, 7]);
        ring.Reset();
        Assert.Equal(0, ring.Count);
        Assert.Equal(0, ring.Read(read));
    }

    [Fact]
    public void RingReadsStayInOrderWhileTheWriterLapsTheReader()
    {
        var ring = new SampleRingBuffer(64);
        var writer = Task.Run(() =>
        {
            // About two million rising values arrive eight at a time while the loop below reads; a
            // value not above the last one read would mean a torn or reordered read.
            for (var next = 0; next < 1 << 21; next += 8)
                ring.Write([next, next + 1, next + 2, next + 3, next + 4, next + 5, next + 6, next + 7]);
        });
        var read = new float[64];
        var last = -1f;
        while (!writer.IsCompleted || ring.Count > 0)
            foreach (var value in read[..ring.Read(read)])
            {
                Assert.True(value > last, $"{value} read after {last}");
                last = value;
            }
    }

    [Fact]
    public void TapForwardsStereoAndWritesItsMonoAverage()
    {
        // Two interleaved stereo frames: (0.5, -0.1) and (1, 0).
        float[] samples = [0.5f, -0.1f, 1f, 0f];
        var bytes = MemoryMarshal.AsBytes(samples.AsSpan()).ToArray();
        var ring = new SampleRingBuffer(16);
        var tap = new PcmTapSampleProvider(new RawSourceWaveStream(bytes, 0, bytes.Length,
            WaveFormat.CreateIeeeFloatWaveFormat(8000, 2)).ToSampleProvider(), ring);
        var buffer = new float[4];
        Assert.Equal(4, tap.Read(buffer));
        Assert.Equal(samples, buffer);
        var mono = new float[4];
        Assert.Equal(2, ring.Read(mono));
        // Mono is the mean of each frame: (0.5 - 0.1) / 2 = 0.2 and (1 + 0) / 2 = 0.5.
        Assert.Equal(0.2f, mono[0], 1e-6f);
        Assert.Equal(0.5f, mono[1], 1e-6f);
    }
}

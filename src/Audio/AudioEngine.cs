/*
 * Plays one local audio file through a shared-mode output player, sending decoded samples through
 * a tap that copies them into the shared ring buffer. Open always tears down earlier playback
 * before building the reader, tap and output. The _intentional flag tells stops the engine starts
 * from a track reaching its end, and only an unflagged stop raises Ended. Snapshot maps the
 * output's state to the app's enum and reports zeros and a null path while no file is open.
 */
using NAudio.Wave;

namespace Yacplayer.Audio;

/// <summary>Manual local playback state machine.</summary>
public sealed class AudioEngine : IDisposable
{
    private readonly SampleRingBuffer _ring;
    private WasapiPlayer? _output;
    private AudioFileReader? _reader;
    private string? _path;
    private bool _muted;
    /// <summary>
    /// Set before every stop the engine starts, then cleared in Open just before Play.
    /// </summary>
    private bool _intentional;
    /// <summary>
    /// Percent, from 0 to 100. ApplyVolume turns it into a reader gain, so 75 becomes 0.75.
    /// </summary>
    private int _volume = 75;
    public event Action? Ended; public event Action<string>? Error;

    public AudioEngine(SampleRingBuffer ring) => _ring = ring;
    public PlaybackSnapshot Snapshot => new(
        _output?.PlaybackState == NAudio.Wave.PlaybackState.Playing ? PlaybackState.Playing :
        _output?.PlaybackState == NAudio.Wave.PlaybackState.Paused ? PlaybackState.Paused : PlaybackState.Stopped,
        _path, _reader?.CurrentTime ?? TimeSpan.Zero, _reader?.TotalTime ?? TimeSpan.Zero,
        _reader?.WaveFormat.SampleRate ?? 0, _reader?.WaveFormat.Channels ?? 0, _volume, _muted);

    public void Open(string path)
    {
        Close();
        try
        {
            // ApplyVolume runs on the new reader so the next track keeps the current volume and
            // mute.
            _path = path; _reader = new AudioFileReader(path); ApplyVolume();
            var tapped = new PcmTapSampleProvider(_reader, _ring);
            _output = new WasapiPlayerBuilder().WithSharedMode().WithLatency(100).Build();
            _output.PlaybackStopped += OnStopped;
            _output.Init(tapped.ToWaveProvider()); _intentional = false; _output.Play();
        }
        catch (Exception exception)
        {
            // Releases whatever was partly built, so Snapshot reports Stopped with no path.
            Close();
            Error?.Invoke($"Cannot play {System.IO.Path.GetFileName(path)}: {exception.Message}");
        }
    }

    public void TogglePause()
    {
        if (_output?.PlaybackState == NAudio.Wave.PlaybackState.Playing) _output.Pause();
        else if (_output?.PlaybackState == NAudio.Wave.PlaybackState.Paused) _output.Play();
    }

    public void Stop()
    {
        _intentional = true; _output?.Stop();
        if (_reader is not null) _reader.Position = 0;
        // Drops buffered samples so the visualizer shows nothing stale.
        _ring.Reset();
    }

    public void Seek(double seconds)
    {
        if (_reader is null) return;
        // The offset is relative and clamped. At 10 s, Seek(-15) lands on 0, and a jump past the
        // end lands on TotalTime.
        _reader.CurrentTime = TimeSpan.FromSeconds(Math.Clamp(
            _reader.CurrentTime.TotalSeconds + seconds, 0, _reader.TotalTime.TotalSeconds));
        _ring.Reset();
    }

    public void SetVolume(int value)
    {
        _volume = Math.Clamp(value, 0, 100);
        ApplyVolume();
    }

    public void ToggleMute()
    {
        _muted = !_muted;
        ApplyVolume();
    }

    private void ApplyVolume()
    {
        // Muting leaves _volume untouched, so unmuting restores the earlier level.
        if (_reader is not null) _reader.Volume = _muted ? 0f : _volume / 100f;
    }

    private void OnStopped(object? sender, StoppedEventArgs e)
    {
        // Device errors go to Error and never raise Ended.
        if (e.Exception is not null) { Error?.Invoke(e.Exception.Message); return; }
        if (!_intentional) Ended?.Invoke();
    }

    private void Close()
    {
        if (_output is not null)
        {
            _intentional = true;
            // Unhooked before Stop so this teardown never reaches OnStopped.
            _output.PlaybackStopped -= OnStopped;
            _output.Stop();
            _output.Dispose();
        }
        _reader?.Dispose(); _output = null; _reader = null; _path = null; _ring.Reset();
    }

    public void Dispose() => Close();
}

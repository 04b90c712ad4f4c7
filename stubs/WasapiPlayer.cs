// Stand-in for NAudio.Wasapi's WasapiPlayer and WasapiPlayerBuilder, compiled off Windows only
// (see src/Yacplayer.csproj), where there is no WASAPI device. It plays without sound: while
// playing, its own thread pulls the provider's bytes at the wave format's real-time rate, in steps
// of about 10 ms, and discards them.
using System.Diagnostics;

namespace NAudio.Wave;

public sealed class WasapiPlayerBuilder
{
    public WasapiPlayerBuilder WithSharedMode() => this;
    public WasapiPlayerBuilder WithLatency(int milliseconds) => this;
    public WasapiPlayer Build() => new();
}

public sealed class WasapiPlayer : IDisposable
{
    private IWaveProvider? _source;
    private Thread? _thread;
    private volatile PlaybackState _state;

    public PlaybackState PlaybackState => _state;
    public event EventHandler<StoppedEventArgs>? PlaybackStopped;

    public void Init(IWaveProvider source) => _source = source;

    public void Play()
    {
        var resume = _state == PlaybackState.Paused;
        _state = PlaybackState.Playing;
        if (resume) return;
        _thread = new Thread(() => Pump(_source!)) { IsBackground = true, Name = "WasapiPlayer stand-in" };
        _thread.Start();
    }

    public void Pause()
    {
        if (_state == PlaybackState.Playing) _state = PlaybackState.Paused;
    }

    /// <summary>
    /// Waits until the pump has stopped reading, unless called from the pump itself (a
    /// PlaybackStopped handler that opens the next track).
    /// </summary>
    public void Stop()
    {
        _state = PlaybackState.Stopped;
        if (_thread is { } thread && thread != Thread.CurrentThread) thread.Join();
    }

    public void Dispose() => Stop();

    private void Pump(IWaveProvider source)
    {
        var format = source.WaveFormat;
        var buffer = new byte[format.AverageBytesPerSecond];
        var clock = Stopwatch.StartNew();
        var last = TimeSpan.Zero;
        var due = 0.0;
        Exception? error = null;
        try
        {
            while (_state != PlaybackState.Stopped)
            {
                Thread.Sleep(10);
                var now = clock.Elapsed;
                if (_state == PlaybackState.Playing) due += (now - last).TotalSeconds * format.AverageBytesPerSecond;
                last = now;
                var count = Math.Min(buffer.Length, (int)due / format.BlockAlign * format.BlockAlign);
                if (count == 0) continue;
                due -= count;
                // An empty read is the end of the source, as at the end of a file.
                if (source.Read(buffer.AsSpan(0, count)) == 0) _state = PlaybackState.Stopped;
            }
        }
        catch (Exception exception)
        {
            error = exception;
            _state = PlaybackState.Stopped;
        }
        PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
    }
}

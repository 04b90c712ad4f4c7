using NAudio.Dsp;
using Yacplayer.Audio;

namespace Yacplayer.Dsp;

/// <summary>
/// Turns the newest tapped samples into band levels from 0 to 1 over log-spaced bands from 40 Hz to
/// 18 kHz, scaled in decibels.
/// </summary>
public sealed class SpectrumAnalyzer
{
    private const double LowHz = 40, HighHz = 18_000, FloorDb = -60;
    private readonly SampleRingBuffer _ring;
    /// <summary>The newest FftSize samples, oldest first.</summary>
    private readonly float[] _window;
    private readonly float[] _incoming;
    private readonly Complex[] _fft;

    public SpectrumAnalyzer(SampleRingBuffer ring, int fftSize)
    {
        _ring = ring;
        _window = new float[fftSize];
        _incoming = new float[ring.Capacity];
        _fft = new Complex[fftSize];
    }

    /// <summary>With nothing new in the ring since the last call, every band is 0.</summary>
    public void Analyze(int sampleRate, float[] bands)
    {
        var read = _ring.Read(_incoming);
        if (read == 0) { Array.Clear(bands); return; }
        var kept = Math.Max(0, _window.Length - read);
        Array.Copy(_window, _window.Length - kept, _window, 0, kept);
        Array.Copy(_incoming, read - (_window.Length - kept), _window, kept, _window.Length - kept);
        for (var i = 0; i < _window.Length; i++)
            _fft[i] = new Complex { X = _window[i] * (float)FastFourierTransform.HannWindow(i, _window.Length) };
        FastFourierTransform.FFT(true, (int)Math.Log2(_window.Length), _fft);

        var lastBin = _window.Length / 2 - 1;
        for (var band = 0; band < bands.Length; band++)
        {
            // Each band takes its strongest bin; bins above the Nyquist frequency are left out.
            var from = (int)(BandEdge(band, bands.Length) * _window.Length / sampleRate);
            var to = Math.Min(lastBin, (int)(BandEdge(band + 1, bands.Length) * _window.Length / sampleRate));
            var peak = 0.0;
            for (var bin = from; bin <= to; bin++) peak = Math.Max(peak, Math.Sqrt(_fft[bin].X * _fft[bin].X + _fft[bin].Y * _fft[bin].Y));
            // The forward FFT divides by its length and the Hann window halves the amplitude, so a
            // full-scale sine peaks at 0.25: times 4 gives 0 dB.
            bands[band] = (float)Math.Clamp((20 * Math.Log10(peak * 4) - FloorDb) / -FloorDb, 0, 1);
        }
    }

    private static double BandEdge(int band, int count) => LowHz * Math.Pow(HighHz / LowHz, band / (double)count);
}

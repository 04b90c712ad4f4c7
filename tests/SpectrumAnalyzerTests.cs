/*
 * Feeds a 1 kHz sine at 48 kHz into the ring and checks the analyzer's 64 bands: a near-full peak
 * in the matching band, low levels far from it, and all zeros when Analyze runs again with no new
 * samples.
 */
using Yacplayer.Audio;
using Yacplayer.Dsp;

namespace Yacplayer.Tests;

public class SpectrumAnalyzerTests
{
    [Fact]
    public void SinePeaksInItsBandAndSilenceFollowsWhenNothingNewArrives()
    {
        var ring = new SampleRingBuffer(32 * 1024);
        var analyzer = new SpectrumAnalyzer(ring, 2048);
        ring.Write(Enumerable.Range(0, 8192).Select(i => (float)Math.Sin(2 * Math.PI * 1000 * i / 48_000)).ToArray());
        var bands = new float[64];
        analyzer.Analyze(48_000, bands);
        // 1 kHz lies in band 33 of 64 log-spaced bands from 40 Hz to 18 kHz.
        Assert.Equal(33, Array.IndexOf(bands, bands.Max()));
        Assert.InRange(bands[33], 0.9f, 1f);
        Assert.All(bands[..20].Concat(bands[50..]), level => Assert.True(level < 0.1f));

        analyzer.Analyze(48_000, bands);
        Assert.All(bands, level => Assert.Equal(0f, level));
    }
}

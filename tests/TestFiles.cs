using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Yacplayer.Tests;

internal static class TestFiles
{
    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "yacplayer-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A 440 Hz tone as 16-bit PCM.</summary>
    public static string Wav(string folder, string name, double seconds, int sampleRate = 22050, int channels = 2)
    {
        var path = Path.Combine(folder, name);
        WaveFileWriter.CreateWaveFile16(path, new SignalGenerator(sampleRate, channels) { Frequency = 440, Gain = 0.5 }
            .Take(TimeSpan.FromSeconds(seconds)));
        return path;
    }
}

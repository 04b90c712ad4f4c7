/*
 * Helpers that give each test a unique temp folder and a 440 Hz tone WAV file of a chosen length.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Yacplayer.Tests;

internal static class TestFiles
{
    public static string NewFolder()
    {
        // A new GUID per call keeps the folders of parallel tests apart.
        var folder = Path.Combine(Path.GetTempPath(), "yacplayer-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A 440 Hz tone as 16-bit PCM, 22050 Hz stereo.</summary>
    public static string Wav(string folder, string name, double seconds)
    {
        var path = Path.Combine(folder, name);
        // Take trims the endless generator to the requested duration.
        WaveFileWriter.CreateWaveFile16(path, new SignalGenerator(22050, 2) { Frequency = 440, Gain = 0.5 }
            .Take(TimeSpan.FromSeconds(seconds)));
        return path;
    }
}

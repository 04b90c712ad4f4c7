/*
 * Round-trips player settings through the store's JSON file, and checks that a truncated or
 * missing file loads as defaults.
 */
using Yacplayer.Configuration;
using Yacplayer.Library;

namespace Yacplayer.Tests;

/// <summary>The store's folder comes from XDG_CONFIG_HOME, set to a folder of the test's own.</summary>
public class SettingsStoreTests
{
    private static readonly string Config = TestFiles.NewFolder();
    private static readonly string SettingsFile = Path.Combine(Config, "Yacplayer", "settings.json");

    /// <summary>
    /// The static constructor sets the variable before any store in this class is built.
    /// </summary>
    static SettingsStoreTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);

    [Fact]
    public async Task SavedSettingsComeBack()
    {
        var saved = new PlayerSettings
        {
            Fps = 60, VisualizerMode = VisualizerMode.Waveform, Recursive = true, LastDirectory = "/music",
            FftSize = 4096, Volume = 40, Muted = true, RepeatMode = RepeatMode.One, Shuffle = true,
            FullscreenVisualizer = true,
        };
        // Every property is set, so strict equivalence checks that each one is written and read
        // back.
        await new SettingsStore().SaveAsync(saved, CancellationToken.None);
        Assert.True(File.Exists(SettingsFile));
        Assert.Equivalent(saved, await new SettingsStore().LoadAsync(CancellationToken.None), strict: true);

        File.WriteAllText(SettingsFile, "{ \"Volume\": ");
        // A cut-off JSON file gives defaults just as a missing file does, with no exception.
        Assert.Equivalent(new PlayerSettings(), await new SettingsStore().LoadAsync(CancellationToken.None), strict: true);
        File.Delete(SettingsFile);
        Assert.Equivalent(new PlayerSettings(), await new SettingsStore().LoadAsync(CancellationToken.None), strict: true);
    }
}

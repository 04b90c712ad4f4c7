using System.Text.Json;

namespace Yacplayer.Configuration;

/// <summary>
/// Keeps the settings as JSON in Yacplayer/settings.json of the user's application-data folder
/// (%APPDATA% on Windows, $XDG_CONFIG_HOME or ~/.config elsewhere).
/// </summary>
public sealed class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Yacplayer", "settings.json");

    /// <summary>A missing file, or one that cannot be read as settings, gives the defaults.</summary>
    public async Task<PlayerSettings> LoadAsync(CancellationToken ct)
    {
        try
        {
            await using var stream = File.OpenRead(_path);
            return await JsonSerializer.DeserializeAsync<PlayerSettings>(stream, Options, ct) ?? new();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return new();
        }
    }

    public async Task SaveAsync(PlayerSettings settings, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await using var stream = File.Create(_path);
        await JsonSerializer.SerializeAsync(stream, settings, Options, ct);
    }
}

/*
 * Parses command-line arguments into an immutable record in one pass and stops at the first error.
 * IsValid is true exactly when Error is null. Flags may come in any order, and one non-option
 * argument becomes the path.
 */
namespace Yacplayer.Cli;

public sealed record Arguments(
    string? Path,
    bool Recursive,
    int? Fps,
    bool NoVisualizer,
    bool Help,
    bool Version,
    bool IsValid,
    string? Error)
{
    public const string HelpText = """
        Yacplayer 1.0 - local terminal music player for Windows
        Usage: yacplayer [path] [--recursive] [--fps 30|60] [--no-visualizer]

        Options:
          -h, --help       Show help without initializing audio
          --version        Show version
          -r, --recursive  Scan folders recursively (reparse points are skipped)
          --fps 30|60      UI frame rate
          --no-visualizer  Start with visualization disabled

        Keys: Space pause/resume; X stop; N/P next/previous; arrows seek/select;
              +/- volume; M mute; F browser; Tab focus; Enter play/open; A append;
              Delete remove from queue (never disk); / search; S shuffle; R repeat;
              V visual mode; H fullscreen visualization; ? help; Q quit.

        Playback: WAV PCM and MP3. M4A/AAC/WMA/FLAC depend on Windows Media Foundation codecs.
        OGG/Opus playback is outside the v1.0 guarantee.
        """;

    public static Arguments Parse(string[] args)
    {
        string? path = null, error = null;
        var recursive = false;
        var noVisualizer = false;
        var help = false;
        var version = false;
        int? fps = null;
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--help" or "-h":
                    help = true;
                    break;
                case "--version":
                    version = true;
                    break;
                case "--recursive" or "-r":
                    recursive = true;
                    break;
                case "--no-visualizer":
                    noVisualizer = true;
                    break;
                // ++i consumes the next argument even when it fails to parse or is not 30 or 60.
                // The next case then records the error, so "--fps 45" is rejected.
                case "--fps" when i + 1 < args.Length && int.TryParse(args[++i], out var value)
                    && value is 30 or 60:
                    fps = value;
                    break;
                case "--fps":
                    error = "--fps must be 30 or 60.";
                    break;
                // Any other argument starting with a dash is rejected, including a lone "-".
                case var unknown when unknown.StartsWith('-'):
                    error = "Unknown option: " + unknown;
                    break;
                default:
                    // A second path is an error. The first path is made absolute against the
                    // current directory.
                    if (path is not null) error = "Only one file or directory path may be supplied.";
                    else path = System.IO.Path.GetFullPath(args[i]);
                    break;
            }
            // Later arguments are never examined, so only the first error is reported.
            if (error is not null) break;
        }
        // Flags set before an error stay set, so "--help --bogus" gives Help true and IsValid
        // false.
        return new Arguments(path, recursive, fps, noVisualizer, help, version,
            error is null, error);
    }
}

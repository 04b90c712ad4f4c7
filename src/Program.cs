using Yacplayer;
using Yacplayer.Cli;
internal class Program {
    static async Task<int> Main(string[] args) {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Console.InputEncoding = System.Text.Encoding.UTF8;
        var options = Arguments.Parse(args);
        // Exit code 2 is for bad arguments. Help and version return 0.
        if (!options.IsValid) { Console.Error.WriteLine(options.Error); Console.Error.WriteLine("Try --help."); return 2; }
        if (options.Help) { Console.WriteLine("Yacplayer 1.0 - local terminal music player for Windows\nUsage: yacplayer [path] [--recursive] [--fps 30|60] [--no-visualizer]\n\nOptions:\n  -h, --help       Show help without initializing audio\n  --version        Show version\n  -r, --recursive  Scan folders recursively (reparse points are skipped)\n  --fps 30|60      UI frame rate\n  --no-visualizer  Start with visualization disabled\n\nKeys: Space pause/resume; X stop; N/P next/previous; arrows seek/select;\n      +/- volume; M mute; F browser; Tab focus; Enter play/open; A append;\n      Delete remove from queue (never disk); / search; S shuffle; R repeat;\n      V visual mode; H fullscreen visualization; ? help; Q quit.\n\nPlayback: WAV PCM and MP3. M4A/AAC/WMA/FLAC depend on Windows Media Foundation codecs.\nOGG/Opus playback is outside the v1.0 guarantee."); return 0; }
        if (options.Version) { Console.WriteLine("Yacplayer 1.0.0"); return 0; }
        // A path that is neither a file nor a folder fails with exit code 3 before the player
        // starts. A null path skips this check.
        if (options.Path is not null && !File.Exists(options.Path) && !Directory.Exists(options.Path)) { Console.Error.WriteLine("Path does not exist: " + options.Path); return 3; }
        using var cts = new CancellationTokenSource();
        // Setting e.Cancel keeps Ctrl+C from ending the process, so RunAsync sees the token and
        // still returns its own exit code.
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
        try { return await new App(options).RunAsync(cts.Token); }
        catch (Exception ex) { Console.Error.WriteLine("Startup failure: " + ex.Message); return 3; }
    }
}

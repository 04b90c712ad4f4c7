/*
 * Sets UTF-8 console encoding, parses arguments, answers help or version, checks the path, then
 * runs App until it ends or Ctrl+C, turning each outcome into an exit code.
 */
using Yacplayer;
using Yacplayer.Cli;
internal class Program {
    static async Task<int> Main(string[] args) {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Console.InputEncoding = System.Text.Encoding.UTF8;
        var options = Arguments.Parse(args);
        if (!options.IsValid) { Console.Error.WriteLine(options.Error); Console.Error.WriteLine("Try --help."); return 2; }
        if (options.Help) { Console.WriteLine(Arguments.HelpText); return 0; }
        if (options.Version) { Console.WriteLine("Yacplayer 1.0.0"); return 0; }
        if (options.Path is not null && !File.Exists(options.Path) && !Directory.Exists(options.Path)) { Console.Error.WriteLine("Path does not exist: " + options.Path); return 3; }
        using var cts = new CancellationTokenSource();
        // Setting e.Cancel keeps the process alive, so App stops through the token instead of
        // being killed.
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
        try { return await new App(options).RunAsync(cts.Token); }
        catch (Exception ex) { Console.Error.WriteLine("Startup failure: " + ex.Message); return 3; }
    }
}

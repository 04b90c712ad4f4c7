/*
 * Launches the built program through dotnet with all three streams redirected, in a fresh working
 * and config folder per test, and checks exit codes and output. Run reads stdout asynchronously
 * while draining stderr, so neither pipe can fill and stall the child. Exit codes seen here are 0
 * for success, 2 for bad arguments and 3 for a missing path.
 */
using System.Diagnostics;

namespace Yacplayer.Tests;

/// <summary>Runs the built program as a user does, with its output redirected.</summary>
public class ProgramTests
{
    private readonly string _config = TestFiles.NewFolder();

    private (int Code, string Output, string Error) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
            WorkingDirectory = _config,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "yacplayer.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        // Pointing XDG_CONFIG_HOME at the test folder keeps the child's settings apart from the
        // user's.
        start.Environment["XDG_CONFIG_HOME"] = _config;
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result, error);
    }

    [Fact]
    public void CommandLineJobsGiveTheirOutputAndExitCodes()
    {
        var (code, output, _) = Run("--help");
        Assert.Equal(0, code);
        Assert.Contains("Usage: yacplayer", output);
        Assert.Equal((0, "Yacplayer 1.0.0\n", ""), Run("--version"));
        Assert.Equal((2, "", "Unknown option: --bogus\nTry --help.\n"), Run("--bogus"));
        Assert.Equal((2, "", "--fps must be 30 or 60.\nTry --help.\n"), Run("--fps", "45"));
        // Two paths count as a usage error.
        Assert.Equal(2, Run("a", "b").Code);
        Assert.Equal(3, Run(Path.Combine(_config, "missing")).Code);

        var music = TestFiles.NewFolder();
        TestFiles.Wav(music, "one.wav", 0.2);
        File.WriteAllText(Path.Combine(music, "notes.txt"), "");
        // With input redirected there is no terminal, so the program only loads the folder,
        // counting the WAV and not notes.txt, and exits 0.
        Assert.Equal((0, "Yacplayer: 1 track(s) loaded. Interactive TUI requires a terminal.\n", ""), Run(music));
    }

    [Fact]
    public void BrowserFolderThatCannotBeListedDoesNotEndTheProgram()
    {
        // The remembered folder lies below a file, so its parent, where the browser opens, is no folder.
        var file = Path.Combine(_config, "file");
        File.WriteAllText(file, "");
        Directory.CreateDirectory(Path.Combine(_config, "Yacplayer"));
        File.WriteAllText(Path.Combine(_config, "Yacplayer", "settings.json"),
            $$"""{ "LastDirectory": "{{Path.Combine(file, "gone")}}" }""");
        // The program must still exit 0, with an empty list, when the browser's folder cannot be
        // listed.
        Assert.Equal((0, "Yacplayer: 0 track(s) loaded. Interactive TUI requires a terminal.\n", ""), Run());
    }
}

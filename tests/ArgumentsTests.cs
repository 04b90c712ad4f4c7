/*
 * Checks that command-line parsing builds an Arguments record with the path made absolute, rejects
 * a missing or non-numeric --fps value, and stops at the first unknown option so later flags are
 * never read.
 */
using Yacplayer.Cli;

namespace Yacplayer.Tests;

public class ArgumentsTests
{
    [Fact]
    public void ParseRules()
    {
        var options = Arguments.Parse(["-r", "--fps", "60", "--no-visualizer", "music"]);
        Assert.Equal(new Arguments(Path.GetFullPath("music"), true, 60, true, false, false, true, null), options);

        Assert.Equal("--fps must be 30 or 60.", Arguments.Parse(["--fps"]).Error);
        Assert.Equal("--fps must be 30 or 60.", Arguments.Parse(["--fps", "fast"]).Error);
        // Parsing stops at the first error, so a later --help is never seen.
        var invalid = Arguments.Parse(["-x", "--help"]);
        Assert.False(invalid.IsValid);
        Assert.Equal("Unknown option: -x", invalid.Error);
        Assert.False(invalid.Help);
        // Help and version may both be set together and still count as valid.
        Assert.True(Arguments.Parse(["--version", "-h"]) is { Help: true, Version: true, IsValid: true });
    }
}

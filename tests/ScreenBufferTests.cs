/*
 * Checks that the screen buffer clips writes to its size and that Diff emits only the escape
 * sequences needed to turn one frame into the next.
 */
using Yacplayer.Terminal;

namespace Yacplayer.Tests;

public class ScreenBufferTests
{
    [Fact]
    public void WriteClipsAtEveryEdge()
    {
        var blank = new ScreenBuffer(5, 3);
        var screen = new ScreenBuffer(5, 3);
        screen.Write(-2, 0, "abcdefgh");
        screen.Write(3, 2, "xyz", CellColor.Red);
        screen.Write(0, -1, "hidden");
        screen.Write(0, 3, "hidden");
        screen.Write(5, 1, "hidden");
        // Cursor positions are 1-based row;column, so column 3 of row 2 becomes \e[3;4H, and "xyz"
        // loses z at the right edge.
        Assert.Equal("\e[1;1H\e[0;39;49mcdefg\e[3;4H\e[0;31;49mxy", screen.Diff(blank));
    }

    [Fact]
    public void DiffRedrawsWholeFirstThenOnlyChangesThenWholeAfterResize()
    {
        var first = new ScreenBuffer(3, 2);
        first.Write(0, 0, "abc");
        // A null previous frame forces a reset, a clear and a full redraw, blank cells included.
        Assert.Equal("\e[0m\e[2J\e[1;1H\e[0;39;49mabc\e[2;1H   ", first.Diff(null));

        var second = new ScreenBuffer(3, 2);
        second.Write(0, 0, "abc");
        second.Write(1, 1, "Z", CellColor.Yellow, CellBackground.Green, bold: true);
        Assert.Equal("\e[2;2H\e[0;33;42;1mZ", second.Diff(first));
        Assert.Equal("", second.Diff(second));

        Assert.StartsWith("\e[0m\e[2J", new ScreenBuffer(4, 2).Diff(second));
    }
}

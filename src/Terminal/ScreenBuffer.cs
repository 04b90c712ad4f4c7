using System.Text;

namespace Yacplayer.Terminal;

/// <summary>
/// One frame as a grid of cells. Diff gives the text that turns the previous frame on the terminal
/// into this one.
/// </summary>
public sealed class ScreenBuffer
{
    private readonly record struct Cell(char Character, CellColor Color, CellBackground Background, bool Bold);

    private readonly Cell[] _cells;
    private readonly int _width;
    private readonly int _height;

    public ScreenBuffer(int width, int height)
    {
        _width = width;
        _height = height;
        _cells = new Cell[width * height];
        Array.Fill(_cells, new Cell(' ', CellColor.Default, CellBackground.Default, false));
    }

    /// <summary>One character a cell from (x, y) rightwards; what falls outside the grid is dropped.</summary>
    public void Write(int x, int y, string text, CellColor color = CellColor.Default,
        CellBackground background = CellBackground.Default, bool bold = false)
    {
        if (y < 0 || y >= _height) return;
        for (var i = Math.Max(0, -x); i < text.Length && x + i < _width; i++)
            _cells[y * _width + x + i] = new Cell(text[i], color, background, bold);
    }

    /// <summary>
    /// With no previous frame, or one of another size, a full redraw: clear, then every row.
    /// Otherwise only the changed cells, each run placed with a cursor move.
    /// </summary>
    public string Diff(ScreenBuffer? previous)
    {
        var full = previous is null || previous._width != _width || previous._height != _height;
        var output = new StringBuilder(full ? "\e[0m\e[2J" : "");
        (CellColor, CellBackground, bool)? style = null;
        var cursor = -1;
        for (var index = 0; index < _cells.Length; index++)
        {
            var cell = _cells[index];
            if (!full && previous!._cells[index] == cell) continue;
            // Every row starts with a cursor move, so a full last column never relies on wrapping.
            if (index != cursor || index % _width == 0) output.Append($"\e[{index / _width + 1};{index % _width + 1}H");
            if (style != (cell.Color, cell.Background, cell.Bold))
            {
                style = (cell.Color, cell.Background, cell.Bold);
                output.Append($"\e[0;{(int)cell.Color};{(int)cell.Background}{(cell.Bold ? ";1" : "")}m");
            }
            output.Append(cell.Character);
            cursor = index + 1;
        }
        return output.ToString();
    }
}

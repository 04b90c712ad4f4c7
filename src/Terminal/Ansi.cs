/*
 * Enum values equal ANSI SGR codes: 30–37, 39 and 90–97 set foreground, and 40–49 and 100–107 set
 * background.
 */
namespace Yacplayer.Terminal;

public enum CellColor { Black = 30, Red = 31, Green = 32, Yellow = 33, Blue = 34, Cyan = 36,
    White = 37, Default = 39, BrightGreen = 92, BrightWhite = 97 }
public enum CellBackground { Default = 49, Black = 40, Green = 42, BrightGreen = 102 }

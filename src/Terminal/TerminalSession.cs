namespace Yacplayer.Terminal;

/// <summary>
/// Holds the terminal in its alternate screen with the cursor hidden; Dispose gives the shell its
/// screen and cursor back.
/// </summary>
public sealed class TerminalSession : IDisposable
{
    public TerminalSession() => Render("\e[?1049h\e[?25l");

    public void Render(string text)
    {
        Console.Out.Write(text);
        Console.Out.Flush();
    }

    public void Dispose() => Render("\e[0m\e[?25h\e[?1049l");
}

/*
 * Runs the interactive terminal player. It loads saved settings, applies command-line overrides,
 * seeds the playlist from the start path, and connects an audio engine and a spectrum analyzer
 * over one shared sample ring buffer. Each frame it drains pending keys through HandleAsync, reads
 * a playback snapshot, smooths the analyzer's 64 bands, builds a full ScreenBuffer and renders
 * only its difference from the previous frame. Key handling switches between the help overlay, the
 * file browser and the queue view, and Draw reads the browser's path, entries, selection and
 * scroll fields back. On exit, volume, mute, repeat and shuffle go into the settings, which are
 * then saved.
 */
using Yacplayer.Audio;
using Yacplayer.Cli;
using Yacplayer.Configuration;
using Yacplayer.Dsp;
using Yacplayer.Library;
using Yacplayer.Terminal;

namespace Yacplayer;

public sealed class App
{
    private Arguments _arguments;
    private readonly Playlist _playlist = new();
    /// <summary>
    /// One ring buffer is passed to both the AudioEngine and the SpectrumAnalyzer created in
    /// RunAsync, so both work over the same samples.
    /// </summary>
    private readonly SampleRingBuffer _ring = new(32 * 1024);
    private readonly SettingsStore _store = new();
    private PlayerSettings _settings = new();
    private string _message = "Ready";
    private bool _help;
    private bool _browserVisible;
    private string _browserPath;
    private IReadOnlyList<BrowserEntry> _browserEntries = Array.Empty<BrowserEntry>();
    /// <summary>
    /// Browser row index: 0 is the "[..]" or "[This PC]" row, and rows 1..Count map to
    /// _browserEntries[row - 1].
    /// </summary>
    private int _browserSelected;
    /// <summary>
    /// First visible browser row; DrawBrowser moves it so the selected row stays on screen.
    /// </summary>
    private int _browserScroll;
    /// <summary>
    /// True while the listing shows drives instead of a directory; Backspace does nothing in that
    /// state.
    /// </summary>
    private bool _browserAtDrives;

    public App(Arguments arguments)
    {
        _arguments = arguments;
        _browserPath = Environment.CurrentDirectory;
    }

    public async Task<int> RunAsync(CancellationToken ct)
    {
        // Saved settings load first and command-line values then overwrite them; because _settings
        // is saved on exit, these overrides carry into later runs.
        _settings = await _store.LoadAsync(ct);
        _playlist.SetRepeat(_settings.RepeatMode);
        if (_settings.Shuffle) _playlist.ToggleShuffle();
        if (_arguments.Fps is { } requestedFps) _settings.Fps = requestedFps;
        if (_arguments.NoVisualizer) _settings.VisualizerMode = VisualizerMode.Off;
        if (_arguments.Recursive) _settings.Recursive = true;
        // Start path precedence: explicit argument, then the saved last directory if non-empty,
        // then the current directory.
        string start = _arguments.Path ?? (!string.IsNullOrEmpty(_settings.LastDirectory) ? _settings.LastDirectory : Environment.CurrentDirectory);
        // Only a directory start is remembered; a file argument leaves LastDirectory unchanged.
        if (Directory.Exists(start)) _settings.LastDirectory = start;
        // Only an explicit path seeds the queue, and the scan runs on the thread pool so a large
        // tree does not block startup.
        string[] initialFiles = _arguments.Path is null
            ? []
            : await Task.Run(() => FileBrowser.Scan(start, _settings.Recursive).ToArray(), ct);
        _playlist.AddRange(initialFiles.Select(path => new TrackEntry(path)));
        // A file start opens the browser at its containing folder, falling back to the current
        // directory when no folder can be taken from it.
        _browserPath = Directory.Exists(start) ? start : Path.GetDirectoryName(start) ?? Environment.CurrentDirectory;
        _browserVisible = _arguments.Path is null;
        if (_browserVisible) await LoadBrowserAsync(_browserPath, ct);
        using var audio = new AudioEngine(_ring);
        var analyzer = new SpectrumAnalyzer(_ring, _settings.FftSize);
        audio.SetVolume(_settings.Volume);
        if (_settings.Muted) audio.ToggleMute();
        audio.Error += value => _message = value;
        // When a track ends, the playlist picks the next one (Next with true, unlike the N key's
        // false); a null result leaves playback stopped and reports the finished queue.
        audio.Ended += () =>
        {
            var next = _playlist.Next(true);
            if (next is null) _message = "Queue finished";
            else audio.Open(next.Path);
        };
        // Autoplay happens only when the argument names an existing file: queue entry 0 becomes
        // current while the engine opens the start path directly.
        if (File.Exists(start) && _playlist.Items.Count > 0)
        {
            _playlist.Play(0);
            audio.Open(start);
        }

        // With redirected input or output there is no interactive screen, so it prints the track
        // count and returns 0 without saving settings.
        if (Console.IsOutputRedirected || Console.IsInputRedirected)
        {
            Console.WriteLine($"Yacplayer: {_playlist.Items.Count} track(s) loaded. Interactive TUI requires a terminal.");
            return 0;
        }

        using var terminal = new TerminalSession();
        ScreenBuffer? previous = null;
        // bands keeps smoothed values across frames; rawBands is overwritten by every Analyze
        // call.
        var bands = new float[64];
        var rawBands = new float[64];
        while (!ct.IsCancellationRequested)
        {
            bool quit = false;
            // Every queued key is handled before drawing, so a burst of presses lands in one
            // frame; HandleAsync returns false to request quit.
            while (!quit && Console.KeyAvailable)
            {
                quit = !await HandleAsync(Console.ReadKey(true), audio, ct);
            }
            if (quit) break;
            int width, height;
            // Any exception while reading the window size ends the loop; sizes below 20x8 are
            // raised to that minimum.
            try
            {
                width = Math.Max(20, Console.WindowWidth);
                height = Math.Max(8, Console.WindowHeight);
            }
            catch
            {
                break;
            }
            var playback = audio.Snapshot;
            // When no track reports a sample rate, the analysis assumes 48000 Hz.
            analyzer.Analyze(playback.SampleRate <= 0 ? 48_000 : playback.SampleRate, rawBands);
            for (int i = 0; i < bands.Length; i++)
            {
                // Bands rise fast and fall slowly: 0.2 with raw 1.0 becomes 0.2 + 0.8 * 0.55 =
                // 0.64, and 0.64 with raw 0 becomes 0.64 - 0.64 * 0.16 = 0.5376.
                float smoothing = rawBands[i] > bands[i] ? 0.55f : 0.16f;
                bands[i] += (rawBands[i] - bands[i]) * smoothing;
                // Values under 0.002 snap to zero, so the slow decay does not leave faint bars on
                // screen indefinitely.
                if (bands[i] < 0.002f) bands[i] = 0;
            }

            var buffer = Draw(width, height, playback, bands);
            // The first frame diffs against null; later frames send only the cells that changed
            // since the last one.
            terminal.Render(buffer.Diff(previous));
            previous = buffer;
            // The delay is whole milliseconds, so 30 fps waits 1000 / 30 = 33 ms per frame.
            try { await Task.Delay(1000 / _settings.Fps, ct); }
            catch (OperationCanceledException) { break; }
        }
        // Playback stops before its snapshot is copied into the settings; saving uses
        // CancellationToken.None so a cancelled ct still saves, and an IOException is swallowed so
        // the exit code stays 0.
        audio.Stop();
        _settings.Volume = audio.Snapshot.Volume;
        _settings.Muted = audio.Snapshot.Muted;
        _settings.RepeatMode = _playlist.Repeat;
        _settings.Shuffle = _playlist.Shuffle;
        try { await _store.SaveAsync(_settings, CancellationToken.None); } catch (IOException) { }
        return 0;
    }

    /// <summary>
    /// Returns false only for Q, outside help mode; every other key, including unmapped ones,
    /// returns true and keeps the loop running.
    /// </summary>
    private async Task<bool> HandleAsync(ConsoleKeyInfo key, AudioEngine audio, CancellationToken ct)
    {
        // While help is open it consumes every key; only Escape, Oem2 or a '?' character close it.
        if (_help)
        {
            if (key.Key is ConsoleKey.Escape or ConsoleKey.Oem2 || key.KeyChar == '?') _help = false;
            return true;
        }
        if (_browserVisible)
        {
            switch (key.Key)
            {
                case ConsoleKey.Q: return false;
                case ConsoleKey.Escape:
                case ConsoleKey.F: _browserVisible = false; break;
                case ConsoleKey.UpArrow: _browserSelected = Math.Max(0, _browserSelected - 1); break;
                // The upper bound is Count, not Count - 1, because row 0 is the parent row and
                // entries occupy rows 1..Count.
                case ConsoleKey.DownArrow: _browserSelected = Math.Min(_browserEntries.Count, _browserSelected + 1); break;
                case ConsoleKey.Backspace:
                    await GoToParentAsync(ct);
                    break;
                case ConsoleKey.Enter:
                    await OpenBrowserSelectionAsync(audio, ct);
                    break;
                case ConsoleKey.A:
                    await AppendBrowserSelectionAsync(ct);
                    break;
            }
            return true;
        }
        switch (key.Key)
        {
            case ConsoleKey.Q: return false;
            case ConsoleKey.Spacebar: audio.TogglePause(); break;
            case ConsoleKey.X: audio.Stop(); break;
            // Play ignores a null result, so N or P past either end of the queue leaves the
            // current track playing.
            case ConsoleKey.N: Play(_playlist.Next(false), audio); break;
            case ConsoleKey.P: Play(_playlist.Previous(), audio); break;
            case ConsoleKey.LeftArrow: audio.Seek(-5); break;
            case ConsoleKey.RightArrow: audio.Seek(5); break;
            case ConsoleKey.UpArrow: _playlist.Select(_playlist.SelectedIndex - 1); break;
            case ConsoleKey.DownArrow: _playlist.Select(_playlist.SelectedIndex + 1); break;
            case ConsoleKey.Enter: Play(_playlist.Play(_playlist.SelectedIndex), audio); break;
            case ConsoleKey.Delete:
                var removed = _playlist.Remove(_playlist.SelectedIndex);
                if (removed is null) audio.Stop();
                else if (audio.Snapshot.Path is not null && !string.Equals(removed.Path, audio.Snapshot.Path, StringComparison.OrdinalIgnoreCase)) audio.Open(removed.Path);
                break;
            case ConsoleKey.M: audio.ToggleMute(); break;
            case ConsoleKey.Add:
            case ConsoleKey.OemPlus: audio.SetVolume(audio.Snapshot.Volume + 5); break;
            case ConsoleKey.Subtract:
            case ConsoleKey.OemMinus: audio.SetVolume(audio.Snapshot.Volume - 5); break;
            case ConsoleKey.S: _playlist.ToggleShuffle(); _message = "Shuffle " + (_playlist.Shuffle ? "on" : "off"); break;
            // Repeat and visualizer modes cycle through integer values and wrap: 2 becomes (2 + 1)
            // % 3 = 0.
            case ConsoleKey.R: _playlist.SetRepeat((RepeatMode)(((int)_playlist.Repeat + 1) % 3)); _message = $"Repeat {_playlist.Repeat}"; break;
            case ConsoleKey.V: _settings.VisualizerMode = (VisualizerMode)(((int)_settings.VisualizerMode + 1) % 3); break;
            case ConsoleKey.H: _settings.FullscreenVisualizer = !_settings.FullscreenVisualizer; break;
            // Opening the browser re-reads the directory every time, so the listing reflects files
            // changed on disk.
            case ConsoleKey.F:
                _browserVisible = true;
                await LoadBrowserAsync(_browserPath, ct);
                break;
            // Only the '?' character opens help, so an unshifted '/' on the same key is ignored. It
            // goes by the character, since on Linux '?' arrives as ConsoleKey.None.
            case var _ when key.KeyChar == '?': _help = true; break;
        }
        return true;
    }

    private static void Play(TrackEntry? track, AudioEngine audio)
    {
        if (track is not null) audio.Open(track.Path);
    }

    /// <summary>
    /// On success it replaces the listing, resets selection and scroll, leaves drive mode and
    /// records the directory as LastDirectory.
    /// </summary>
    private async Task LoadBrowserAsync(string path, CancellationToken ct)
    {
        _message = "Loading " + path;
        IReadOnlyList<BrowserEntry> entries;
        // Browser state is replaced only after enumeration returns, so if EnumerateAsync throws,
        // the previous listing stays on screen and the reason goes into the message line.
        try { entries = await FileBrowser.EnumerateAsync(path, ct); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { _message = exception.Message; return; }
        _browserPath = path;
        _browserEntries = entries;
        _browserSelected = 0;
        _browserScroll = 0;
        _browserAtDrives = false;
        _settings.LastDirectory = path;
        _message = entries.Count == 0 ? "No audio files or subdirectories (use [..] to go back)" : $"{entries.Count} item(s)";
    }

    /// <summary>
    /// At a filesystem root GetParent returns null and the drive list is shown; once that list is
    /// up, going further up is a no-op.
    /// </summary>
    private async Task GoToParentAsync(CancellationToken ct)
    {
        var parent = Directory.GetParent(_browserPath);
        if (_browserAtDrives) return;
        if (parent is not null) await LoadBrowserAsync(parent.FullName, ct);
        else ShowDrives();
    }

    /// <summary>
    /// Only ready drives are listed, each as a directory entry holding its root path, so Enter on
    /// one loads it through LoadBrowserAsync; "This PC" is only a display label.
    /// </summary>
    private void ShowDrives()
    {
        _browserAtDrives = true;
        _browserPath = "This PC";
        _browserSelected = 0;
        _browserScroll = 0;
        _browserEntries = DriveInfo.GetDrives()
            .Where(drive => drive.IsReady)
            .Select(drive => new BrowserEntry(drive.RootDirectory.FullName, true))
            .ToArray();
        _message = $"{_browserEntries.Count} drive(s)";
    }

    /// <summary>
    /// Row 0 goes up a level; the unsigned comparison rejects negative and too-large indexes in one
    /// test.
    /// </summary>
    private async Task OpenBrowserSelectionAsync(AudioEngine audio, CancellationToken ct)
    {
        if (_browserSelected == 0)
        {
            await GoToParentAsync(ct);
            return;
        }
        var index = _browserSelected - 1;
        if ((uint)index >= (uint)_browserEntries.Count) return;
        var entry = _browserEntries[index];
        if (entry.IsDirectory)
        {
            await LoadBrowserAsync(entry.Path, ct);
            return;
        }
        // A file already in the queue is replayed at its existing position instead of being added
        // a second time.
        int trackIndex = FindOrAddTrack(entry.Path);
        Play(_playlist.Play(trackIndex), audio);
        // Starting a file from the browser closes it and returns to the player view.
        _browserVisible = false;
        _message = "Playing " + Path.GetFileName(entry.Path);
    }

    /// <summary>
    /// Adds the selected file, or every file a scan of the selected directory returns, to the end
    /// of the queue without playing it.
    /// </summary>
    private async Task AppendBrowserSelectionAsync(CancellationToken ct)
    {
        if (_browserSelected == 0)
        {
            _message = "Parent entry cannot be added";
            return;
        }
        int index = _browserSelected - 1;
        if ((uint)index >= (uint)_browserEntries.Count) return;
        var entry = _browserEntries[index];
        string[] paths = entry.IsDirectory
            ? await Task.Run(() => FileBrowser.Scan(entry.Path, _settings.Recursive).ToArray(), ct)
            : new[] { entry.Path };
        int added = 0;
        foreach (string path in paths)
        {
            // Case-insensitive duplicate check; each added track is seen by later checks, so a
            // scan of 3 files with 1 already queued reports "Added 2 track(s)".
            if (_playlist.Items.Any(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase))) continue;
            _playlist.Add(new TrackEntry(path));
            added++;
        }
        _message = $"Added {added} track(s)";
    }

    /// <summary>
    /// Linear, case-insensitive search of the queue; when nothing matches it appends the path and
    /// returns the new last index.
    /// </summary>
    private int FindOrAddTrack(string path)
    {
        for (int i = 0; i < _playlist.Items.Count; i++)
            if (string.Equals(_playlist.Items[i].Path, path, StringComparison.OrdinalIgnoreCase)) return i;
        _playlist.Add(new TrackEntry(path));
        return _playlist.Items.Count - 1;
    }

    /// <summary>
    /// The header is always drawn; the browser then takes everything below it. Otherwise the layout
    /// is fullscreen spectrum, compact (under 90 columns or 22 rows), or wide, and help is overlaid
    /// last.
    /// </summary>
    private ScreenBuffer Draw(int width, int height, PlaybackSnapshot playback, float[] bands)
    {
        var screen = new ScreenBuffer(width, height);
        DrawBox(screen, 0, 0, width - 1, 2, " Yacplayer ", CellColor.Green);
        string state = playback.State == PlaybackState.Playing ? "> PLAYING" : playback.State.ToString().ToUpperInvariant();
        // One cell per 10 percent, clamped to 0..10: 73% gives 7 solid cells and 3 dots, and any
        // volume above 100% still shows 10.
        int volumeCells = Math.Clamp(playback.Volume / 10, 0, 10);
        string transport = $"{state}  |  Vol {playback.Volume,3}% {new string('█', volumeCells)}{new string('.', 10 - volumeCells)}  |  Repeat: {_playlist.Repeat}  |  Shuffle: {(_playlist.Shuffle ? "On" : "Off")}  |  Output: WASAPI";
        screen.Write(14, 1, Fit(transport, Math.Max(1, width - 16)), CellColor.White, CellBackground.Default, true);

        if (_browserVisible)
        {
            DrawBrowser(screen, width, height);
            return screen;
        }

        var current = _playlist.CurrentIndex is { } index ? _playlist.Items[index] : null;
        // The fullscreen visualizer fills everything between the header and the footer.
        if (_settings.FullscreenVisualizer)
        {
            DrawBox(screen, 0, 3, width - 1, height - 2, " Spectrum (FFT) ", CellColor.Green);
            DrawSpectrum(screen, 1, 4, width - 2, Math.Max(1, height - 6), bands);
        }
        else if (width < 90 || height < 22)
        {
            DrawBox(screen, 0, 3, width - 1, 7, " Now Playing ", CellColor.Green);
            screen.Write(2, 4, Fit(current is null ? "No track selected" : current.Title, width - 4), CellColor.White, CellBackground.Default, true);
            screen.Write(2, 5, Fit(current?.Artist ?? "Select a track with F", width - 4), CellColor.Green, CellBackground.Default, false);
            DrawProgress(screen, 2, 6, width - 4, playback);
            DrawBox(screen, 0, 8, width - 1, height - 2, " Spectrum (FFT) ", CellColor.Green);
            DrawSpectrum(screen, 1, 10, width - 2, Math.Max(1, height - 12), bands);
        }
        else
        {
            // The left column gets 72% of the width but at least 68 columns; width 120 gives 86,
            // so the queue box spans columns 86 to 119.
            int left = Math.Max(68, width * 72 / 100);
            int nowBottom = 9;
            int playbackTop = height - 9;
            DrawBox(screen, 0, 3, left - 1, nowBottom, " Now Playing ", CellColor.Green);
            screen.Write(3, 5, Fit(current is null ? "No track selected" : current.Title, left - 6), CellColor.White, CellBackground.Default, true);
            screen.Write(3, 6, Fit(current?.Artist ?? "Open the file browser with F", left - 6), CellColor.Green, CellBackground.Default, false);
            screen.Write(3, 7, $"{Path.GetExtension(playback.Path ?? "").TrimStart('.').ToUpperInvariant(),-6} | {playback.SampleRate / 1000.0:0.0} kHz | {playback.Channels} ch | {playback.Duration:mm\\:ss}");
            DrawProgress(screen, 3, 8, left - 6, playback);

            DrawBox(screen, left, 3, width - 1, height - 2, $" Queue ({_playlist.Items.Count}) ", CellColor.Green);
            // The queue always lists from item 0 with no scrolling, so tracks past the last row
            // are not shown.
            int rows = Math.Max(1, height - 8);
            for (int i = 0; i < rows && i < _playlist.Items.Count; i++)
            {
                var track = _playlist.Items[i];
                bool active = i == _playlist.CurrentIndex;
                bool selected = i == _playlist.SelectedIndex;
                string line = $"{(active ? '>' : ' ')} {i + 1,2}. {track.Title}";
                screen.Write(left + 2, 5 + i, Fit(line, width - left - 4), active ? CellColor.Black : selected ? CellColor.Yellow : CellColor.Default, active ? CellBackground.Green : CellBackground.Default, active);
            }

            DrawBox(screen, 0, 10, left - 1, playbackTop - 1, " Spectrum (FFT) ", CellColor.Green);
            screen.Write(Math.Max(2, left - 33), 11, $"40 Hz - 18 kHz | {_settings.FftSize} bins", CellColor.Cyan, CellBackground.Default, false);
            DrawSpectrum(screen, 1, 12, left - 2, Math.Max(1, playbackTop - 13), bands);
            // The bottom strip of the left column is split evenly into Playback and Audio Info
            // boxes.
            int half = left / 2;
            DrawBox(screen, 0, playbackTop, half - 1, height - 2, " Playback ", CellColor.Green);
            screen.Write(3, playbackTop + 2, $"Volume   : {playback.Volume}% {new string('█', Math.Clamp(playback.Volume / 10, 0, 10))}", CellColor.Green);
            screen.Write(3, playbackTop + 3, $"Repeat   : {_playlist.Repeat}");
            screen.Write(3, playbackTop + 4, "Shuffle  : " + (_playlist.Shuffle ? "On" : "Off"));
            screen.Write(3, playbackTop + 5, "Output   : WASAPI shared");
            DrawBox(screen, half, playbackTop, left - 1, height - 2, " Audio Info ", CellColor.Green);
            screen.Write(half + 3, playbackTop + 2, "Format      : " + Path.GetExtension(playback.Path ?? "").TrimStart('.').ToUpperInvariant(), CellColor.Green);
            screen.Write(half + 3, playbackTop + 3, $"Sample rate : {playback.SampleRate:N0} Hz", CellColor.Green);
            screen.Write(half + 3, playbackTop + 4, $"Channels    : {playback.Channels}", CellColor.Green);
            screen.Write(half + 3, playbackTop + 5, $"Duration    : {playback.Duration:mm\\:ss}", CellColor.Green);
        }

        string footer = _help ? "Esc Close help" : "Hotkeys: [Space] Play/Pause | [Left/Right] Seek | [Up/Down] Select | [F] Files | [S] Shuffle | [R] Repeat | [Q] Quit | [?] Help";
        screen.Write(0, height - 1, Fit(footer, width), CellColor.Green, CellBackground.Default, true);
        if (_help)
        {
            // The help overlay blanks the body rows, leaving the header and the footer already
            // written, then prints the key list on top.
            for (int y = 2; y < height - 2; y++) screen.Write(2, y, new string(' ', Math.Max(0, width - 4)));
            screen.Write(4, 3, "KEYS: Space pause  X stop  N/P next/prev  Left/Right seek");
            screen.Write(4, 4, "+/- volume  M mute  Enter play  Del remove  S shuffle");
            screen.Write(4, 5, "R repeat  V visualizer  H fullscreen  Q quit  Esc close");
        }
        return screen;
    }

    /// <summary>
    /// Layout: "mm:ss " in the first 6 columns, a bar of width - 13 cells, then the duration at
    /// width - 5. With width 40 and 90 of 180 s the bar is 27 cells, 13 filled and 14 dots; a zero
    /// duration shows an empty bar.
    /// </summary>
    private static void DrawProgress(ScreenBuffer screen, int x, int y, int width, PlaybackSnapshot playback)
    {
        double total = playback.Duration.TotalSeconds;
        double ratio = total <= 0 ? 0 : Math.Clamp(playback.Position.TotalSeconds / total, 0, 1);
        int barWidth = Math.Max(1, width - 13);
        int filled = Math.Clamp((int)(ratio * barWidth), 0, barWidth);
        screen.Write(x, y, $"{playback.Position:mm\\:ss} ");
        screen.Write(x + 6, y, new string('█', filled), CellColor.Green);
        screen.Write(x + 6 + filled, y, new string('·', barWidth - filled));
        screen.Write(x + width - 5, y, $"{playback.Duration:mm\\:ss}");
    }

    private void DrawSpectrum(ScreenBuffer screen, int left, int top, int width, int height, float[] bands)
    {
        // The spectrum is drawn only in Spectrum mode. Any other mode leaves the box empty.
        if (_settings.VisualizerMode == VisualizerMode.Spectrum && width > 0 && height > 0)
        {
            int bottom = top + height - 1;
            for (int x = 0; x < width; x++)
            {
                // Each column maps to a fractional band position and blends its two nearest bands;
                // with 64 bands and width 127, position is x / 2, so column 3 sits halfway between
                // bands 1 and 2.
                double position = x * (bands.Length - 1d) / Math.Max(1, width - 1);
                int a = (int)position;
                int b = Math.Min(bands.Length - 1, a + 1);
                double interpolated = bands[a] * (1 - (position - a)) + bands[b] * (position - a);
                // A band value is read as a fraction of the area height: 0.5 at height 10 fills 5
                // cells.
                int bars = Math.Clamp((int)Math.Round(interpolated * height), 0, height);
                for (int y = 0; y < bars; y++)
                {
                    // Color depends on a cell's height within the area: below 42% green, from 42%
                    // to under 72% yellow, above that red.
                    double ratio = y / (double)Math.Max(1, height - 1);
                    var color = ratio >= 0.72 ? CellColor.Red : ratio >= 0.42 ? CellColor.Yellow : CellColor.Green;
                    screen.Write(left + x, bottom - y, "█", color);
                }
                // The peak mark sits on the cell just above the bar; a full-height bar has no such
                // cell, so the mark replaces its top block.
                if (bars > 0) screen.Write(left + x, Math.Max(top, bottom - bars), "-", CellColor.Yellow, bold: true);
            }
        }
    }

    private void DrawBrowser(ScreenBuffer screen, int width, int height)
    {
        int top = 3;
        int bottom = height - 3;
        // From 70 columns up, files take two thirds of the width and the queue the rest; narrower,
        // files fill the width and the queue panel is skipped.
        int leftWidth = width >= 70 ? width * 2 / 3 : width;
        int rightStart = leftWidth;
        int rightEnd = width - 1;
        DrawBox(screen, 0, top, leftWidth - 1, bottom, " FILES ");
        if (rightStart < width) DrawBox(screen, rightStart, top, rightEnd, bottom, " QUEUE ");
        screen.Write(2, top + 1, Fit(_browserPath, Math.Max(1, leftWidth - 5)), CellColor.Yellow);
        screen.Write(2, top + 2, "Name", CellColor.Cyan);
        screen.Write(Math.Max(2, leftWidth - 12), top + 2, "Type", CellColor.Cyan);
        int rowsTop = top + 3;
        int rows = Math.Max(1, bottom - rowsTop);
        // Rows to list: the parent or root row plus one per entry.
        int visibleCount = _browserEntries.Count + 1;
        // Scroll is corrected during drawing: with 10 rows, selection 15 and scroll 0, scroll
        // becomes 15 - 10 + 1 = 6.
        if (_browserSelected < _browserScroll) _browserScroll = _browserSelected;
        if (_browserSelected >= _browserScroll + rows) _browserScroll = _browserSelected - rows + 1;
        for (int row = 0; row < rows; row++)
        {
            int index = row + _browserScroll;
            if (index >= visibleCount) break;
            bool selected = index == _browserSelected;
            var color = selected ? CellColor.Yellow : CellColor.Default;
            if (index == 0)
            {
                string name = _browserAtDrives ? "[This PC]" : "[..]";
                screen.Write(2, rowsTop + row, $"{(selected ? '>' : ' ')} {name}", color);
                screen.Write(Math.Max(2, leftWidth - 12), rowsTop + row, _browserAtDrives ? "ROOT" : "PARENT", color);
            }
            else
            {
                var entry = _browserEntries[index - 1];
                int nameWidth = Math.Max(5, leftWidth - 16);
                string label = _browserAtDrives ? entry.Path : Path.GetFileName(entry.Path);
                screen.Write(2, rowsTop + row, $"{(selected ? '>' : ' ')} {Fit(label, nameWidth)}", color);
                screen.Write(Math.Max(2, leftWidth - 12), rowsTop + row, entry.IsDirectory ? "DIR" : Path.GetExtension(entry.Path).TrimStart('.').ToUpperInvariant(), entry.IsDirectory ? CellColor.Cyan : color);
            }
        }
        if (rightStart < width)
        {
            int queueWidth = Math.Max(1, width - rightStart - 4);
            int queueRows = Math.Max(1, bottom - top - 2);
            for (int i = 0; i < queueRows && i < _playlist.Items.Count; i++)
            {
                string marker = i == _playlist.CurrentIndex ? "*" : " ";
                screen.Write(rightStart + 2, top + 2 + i, Fit($"{marker} {i + 1,3} {_playlist.Items[i].Title}", queueWidth), i == _playlist.CurrentIndex ? CellColor.Green : CellColor.Default);
            }
            if (_playlist.Items.Count == 0) screen.Write(rightStart + 2, top + 2, "Queue is empty");
        }
        // The browser writes its own key hints and status message on the last two rows instead of
        // the player footer.
        screen.Write(1, height - 2, Fit(" Enter Open/Play   Backspace Parent   A Add   F/Esc Close   Q Quit", width - 2), CellColor.Cyan);
        screen.Write(1, height - 1, Fit(_message, width - 2));
    }

    /// <summary>
    /// Boxes narrower than 5 columns or shorter than 3 rows are skipped. Green draws a bright green
    /// frame with a black-on-bright-green title; other colors frame in that color with a yellow
    /// title.
    /// </summary>
    private static void DrawBox(ScreenBuffer screen, int left, int top, int right, int bottom, string title, CellColor color = CellColor.Cyan)
    {
        if (right - left < 4 || bottom - top < 2) return;
        var frame = color == CellColor.Green ? CellColor.BrightGreen : color;
        screen.Write(left, top, "+" + new string('-', right - left - 1) + "+", frame);
        var titleBackground = color == CellColor.Green ? CellBackground.BrightGreen : CellBackground.Default;
        var titleForeground = color == CellColor.Green ? CellColor.Black : CellColor.Yellow;
        screen.Write(left + 2, top, title, titleForeground, titleBackground, true);
        for (int y = top + 1; y < bottom; y++)
        {
            screen.Write(left, y, "|", frame);
            screen.Write(right, y, "|", frame);
        }
        screen.Write(left, bottom, "+" + new string('-', right - left - 1) + "+", frame);
    }

    /// <summary>
    /// Truncates to width, marking the cut with a trailing "~": "Playlist" at width 5 becomes
    /// "Play~", width 1 keeps only the first character, and a width of 0 or less yields an empty
    /// string.
    /// </summary>
    private static string Fit(string value, int width)
    {
        if (width <= 0) return "";
        if (value.Length > width) return width == 1 ? value[..1] : value[..(width - 1)] + "~";
        return value;
    }
}

using Yacplayer.Library;

namespace Yacplayer.Configuration;

/// <summary>Everything kept between runs, with the defaults of a first start.</summary>
public sealed class PlayerSettings
{
    public int Fps { get; set; } = 30;
    public VisualizerMode VisualizerMode { get; set; }
    public bool Recursive { get; set; }
    public string? LastDirectory { get; set; }
    /// <summary>A power of two, the spectrum's FFT length.</summary>
    public int FftSize { get; set; } = 2048;
    public int Volume { get; set; } = 75;
    public bool Muted { get; set; }
    public RepeatMode RepeatMode { get; set; }
    public bool Shuffle { get; set; }
    public bool FullscreenVisualizer { get; set; }
}

/*
 * Visualization styles the player can draw, plus Off for none.
 */
namespace Yacplayer.Configuration;

public enum VisualizerMode { Spectrum, Waveform, Off }

/*
 * Repeat setting: none, the whole list, or one track.
 */
namespace Yacplayer.Library;

public enum RepeatMode { Off, All, One }

/*
 * Metadata loading outcome for a track: pending, loaded or failed.
 */
namespace Yacplayer.Library;

public enum MetadataState { Pending, Loaded, Failed }

/*
 * Sits between the file reader and the output. Each Read passes samples on unchanged, then
 * averages each frame's channels into one mono value and writes it to the ring buffer.
 */
using NAudio.Wave;

namespace Yacplayer.Audio;

/// <summary>Forwards player output unchanged while copying monaural analysis samples.</summary>
public sealed class PcmTapSampleProvider : ISampleProvider
{
    private readonly ISampleProvider _source;
    private readonly SampleRingBuffer _ring;

    public PcmTapSampleProvider(ISampleProvider source, SampleRingBuffer ring)
        => (_source, _ring) = (source, ring);

    public WaveFormat WaveFormat => _source.WaveFormat;

    public int Read(Span<float> buffer)
    {
        var read = _source.Read(buffer);
        var channels = Math.Max(1, WaveFormat.Channels);
        if (channels == 1) _ring.Write(buffer[..read]);
        else
        {
            Span<float> mono = stackalloc float[1];
            // Only whole frames are averaged, so a stereo read of 5 samples yields two mono
            // values.
            for (var i = 0; i + channels <= read; i += channels)
            {
                var sum = 0f;
                for (var c = 0; c < channels; c++) sum += buffer[i + c];
                mono[0] = sum / channels;
                _ring.Write(mono);
            }
        }
        return read;
    }
}

// Stand-in for a Speex wideband encoder (a native/managed Speex codec that can't be had here):
// it takes 16 kHz 16-bit mono PCM frames and passes each frame through unchanged.
using System;

namespace Speex;

public class SpeexEncoder
{
    /// <summary>Samples per frame: 320, i.e. 20 ms at 16 kHz (Speex wideband).</summary>
    public int FrameSize => 320;

    /// <summary>Returns the frame's bytes unchanged (no compression).</summary>
    public byte[] Encode(byte[] pcm, int offset, int count)
    {
        var frame = new byte[count];
        Array.Copy(pcm, offset, frame, 0, count);
        return frame;
    }
}

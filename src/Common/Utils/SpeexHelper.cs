using System.IO;
using Speex;

namespace lansaTor.Common.Utils;

/// <summary>
/// 把本地 PCM（16 位单声道）逐帧交给 Speex 编码器，返回各帧编码结果依次相连的数据。
/// </summary>
public class SpeexHelper
{
    private static readonly SpeexHelper instance = new SpeexHelper();

    private readonly SpeexEncoder _encoder = new SpeexEncoder();

    private SpeexHelper()
    {
    }

    public static SpeexHelper Instance()
    {
        return instance;
    }

    /// <summary>
    /// 不足一帧的尾部数据被丢弃。
    /// </summary>
    public byte[] Encode(byte[] pcm)
    {
        int frameBytes = _encoder.FrameSize * 2;
        using var output = new MemoryStream();
        for (int offset = 0; offset + frameBytes <= pcm.Length; offset += frameBytes)
        {
            var encoded = _encoder.Encode(pcm, offset, frameBytes);
            output.Write(encoded, 0, encoded.Length);
        }

        return output.ToArray();
    }
}

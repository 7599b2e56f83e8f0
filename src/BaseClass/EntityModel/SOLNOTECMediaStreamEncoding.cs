/*
 * Stream encodings under one SOLNOTECApi tag, numbered from H264 = 0 to Flac = 16 in declaration
 * order.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("mediaStream:Encoding")]
    public enum SOLNOTECMediaStreamEncoding
    {
        H264,
        Hevc,
        Vvc,
        Vp8,
        Vp9,
        Av1,
        Vc1,
        Avi,
        Webm,
        Mp4,
        Aac,
        Aptx,
        Opus,
        Vorbis,
        Pcm,
        Mp3,
        Flac,
    }
}

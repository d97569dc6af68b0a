namespace FFmpeg.AutoGen
{
    /// <summary>
    /// The codecs a sequence video can be encoded with (chosen in the preferences).
    /// </summary>
    public enum VideoCodec
    {
        H264,
        H264_10Bit,
        H265,
    }
}

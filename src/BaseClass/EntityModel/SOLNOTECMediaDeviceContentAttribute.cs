/*
 * Content attributes run from Video = 0 to MultichannelAudioDownmix = 4 and are sequential, not
 * bit flags, so Audio | StereoAudio gives 3, which is MultichannelAudio.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("mediaDevice:ContentAttribute")]
    public enum SOLNOTECMediaDeviceContentAttribute
    {
        Video,
        Audio,
        StereoAudio,
        MultichannelAudio,
        MultichannelAudioDownmix,
    }
}

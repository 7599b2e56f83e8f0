/*
 * Media connector types tagged with SOLNOTECApi text, with Custom = 0 and Arc = 17; reordering
 * members changes their numeric values.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("mediaDevice:ConnectorType")]
    public enum SOLNOTECMediaDeviceConnectorType
    {
        Custom,
        AnalogAudio,
        CoaxAudio,
        OpticalAudio,
        CompositeVideo,
        Vga,
        Rgbhv,
        Dvi,
        Hdmi,
        Stream,
        Expander,
        Generic,
        Sdi,
        DisplayPort,
        Usb,
        SVideo,
        ComponentVideo,
        Arc,
    }
}

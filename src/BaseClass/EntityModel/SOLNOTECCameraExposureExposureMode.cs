/*
 * Camera exposure modes under a SOLNOTECApi tag, running from FullAuto = 0 through Bright = 8, so
 * appending members keeps existing numbers.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("cameraExposure:ExposureMode")]
    public enum SOLNOTECCameraExposureExposureMode
    {
        FullAuto,
        Manual,
        ShutterPriority,
        IrisPriority,
        GainPriority,
        IrisAuto,
        ShutterAuto,
        GainAuto,
        Bright,
    }
}

/*
 * Remote switch modes Latched = 0 and Momentary = 1.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("shadeAdvancedMotorControls:RemoteSwitchMode")]
    public enum SOLNOTECShadeAdvancedMotorControlsRemoteSwitchMode
    {
        Latched,
        Momentary,
    }
}

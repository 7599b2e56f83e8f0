/*
 * Error severities in which Unknown is 0, the default for an unset value of this type.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("errorIndicator:DeviceErrorCodeSeverity")]
    public enum SOLNOTECErrorIndicatorDeviceErrorCodeSeverity
    {
        Unknown,
        Error,
        Warning,
        Info,
    }
}

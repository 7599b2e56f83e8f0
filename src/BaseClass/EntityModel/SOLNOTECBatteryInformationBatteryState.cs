/*
 * Battery states numbered from Unknown = 0 to Critical = 4, tagged with SOLNOTECApi text.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("batteryInformation:BatteryState")]
    public enum SOLNOTECBatteryInformationBatteryState
    {
        Unknown,
        Missing,
        Good,
        Low,
        Critical,
    }
}

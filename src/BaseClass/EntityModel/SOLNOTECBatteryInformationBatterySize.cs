/*
 * Battery size values tagged with SOLNOTECApi text, numbered from Aaa = 0 to Other = 7.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("batteryInformation:BatterySize")]
    public enum SOLNOTECBatteryInformationBatterySize
    {
        Aaa,
        Aa,
        C,
        D,
        N,
        NineVolt,
        Proprietary,
        Other,
    }
}

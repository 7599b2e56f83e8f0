/*
 * Pool enums in which part types, render hints and pool types carry SOLNOTECApi tags but
 * SOLNOTECPoolValueKind has none. Their defaults are Unknown, OnOff, Pool and OnOff, each being
 * value 0, and PoolLights is 10.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("poolPart:PartType")]
    public enum SOLNOTECPoolPartPartType
    {
        Unknown,
        FilterPump,
        OtherPump,
        Heater,
        Relay,
        Setpoint,
        AirTemperature,
        WaterTemperature,
        Sensor,
        Lights,
        PoolLights,
    }
    [SOLNOTECApi("poolPart:RenderHint")]
    public enum SOLNOTECPoolPartRenderHint
    {
        OnOff,
        OnOffValues,
        SetpointTarget,
        SetpointActual,
        Slider,
        Status,
    }
    [SOLNOTECApi("pool:Type")]
    public enum SOLNOTECPoolType
    {
        Pool,
        Spa,
        Other,
    }
    public enum SOLNOTECPoolValueKind
    {
        OnOff,
        Number,
        Text,
    }
}

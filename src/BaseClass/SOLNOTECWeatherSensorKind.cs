/*
 * Weather sensor kinds with temperature as 0 and no unknown member.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECWeatherSensorKind
    {
        temperature,
        soilMoisture,
        leak,
        airQuality,
    }
}

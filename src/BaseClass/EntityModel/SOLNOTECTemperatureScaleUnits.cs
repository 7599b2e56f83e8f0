/*
 * Temperature units in which Celsius is 0 and so is the default.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("crestron:TemperatureScaleUnits")]
    public enum SOLNOTECTemperatureScaleUnits
    {
        Celsius,
        Fahrenheit,
    }
}

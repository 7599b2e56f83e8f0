/*
 * Light categories run from unknown = 0 to colorHSVTunable = 5, and the light modes are hsv = 0
 * and cct = 1.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECLightCat
    {
        unknown,
        switched,
        dimmable,
        dimmableTunable,
        colorHSV,
        colorHSVTunable,
    }
    public enum SOLNOTECLightMode
    {
        hsv,
        cct,
    }
}

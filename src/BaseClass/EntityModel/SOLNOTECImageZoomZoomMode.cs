/*
 * Image zoom modes in which Composite is 0 and so the default value.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("imageZoom:ZoomMode")]
    public enum SOLNOTECImageZoomZoomMode
    {
        Composite,
        PreferOptical,
        PreferDigital,
        OnlyOptical,
        OnlyDigital,
    }
}

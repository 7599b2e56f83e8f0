/*
 * Camera move commands in which pans and diagonals take 0 to 7, followed by the zoom, focus and
 * brightness pairs at 8 to 13.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECCameraMove
    {
        left,
        right,
        up,
        down,
        upLeft,
        upRight,
        downLeft,
        downRight,
        zoomIn,
        zoomOut,
        focusCloser,
        focusFarther,
        brightnessUp,
        brightnessDown,
    }
}

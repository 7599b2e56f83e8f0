/*
 * Cover categories numbered from unknown = 0 to gate = 5.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECCoverCat
    {
        unknown,
        shade,
        curtain,
        garagedoor,
        door,
        gate,
    }
}

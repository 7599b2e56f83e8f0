/*
 * Entry errors in which none is 0 and unknown comes last at 4, not 0.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECEntryError
    {
        none,
        jammed,
        objectInPath,
        manuallyStopped,
        unknown,
    }
}

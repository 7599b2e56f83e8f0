/*
 * Media kinds in which none is 0 and the default.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECMediaKind
    {
        none,
        movie,
        episode,
        music,
        other,
    }
}

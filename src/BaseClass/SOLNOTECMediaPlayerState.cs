/*
 * Player states in which stopped is 0 and so is the default.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECMediaPlayerState
    {
        stopped,
        playing,
        paused,
        buffering,
    }
}

/*
 * Three intercom enums for actions, call states and status, each starting at 0 with call, idle and
 * enabled.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECIntercomAction
    {
        call,
        page,
        monitor,
    }
    public enum SOLNOTECIntercomCall
    {
        idle,
        ringing,
        connected,
    }
    public enum SOLNOTECIntercomStatus
    {
        enabled,
        pagingDisabled,
        disabled,
    }
}

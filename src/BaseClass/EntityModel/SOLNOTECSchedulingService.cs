/*
 * Meeting durations and statuses for the scheduling service; the duration members are named _30,
 * _60 and _90 but hold 0, 1 and 2, so casting one to int does not give minutes.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("schedulingService:MeetingDuration")]
    public enum SOLNOTECSchedulingServiceMeetingDuration
    {
        _30,
        _60,
        _90,
    }
    /// <summary>
    /// NotStarted's SOLNOTECApi text contains a space: "Not started".
    /// </summary>
    [SOLNOTECApi("schedulingService:MeetingStatus")]
    public enum SOLNOTECSchedulingServiceMeetingStatus
    {
        [SOLNOTECApi("Not started")]
        NotStarted,
        [SOLNOTECApi("Started")]
        Started,
        [SOLNOTECApi("Ended")]
        Ended,
    }
}

namespace SOLNOTEC.BaseClass.EntityModel
{
    /// <summary>
    /// Each member's SOLNOTECApi text equals its own name; Accepted is 0.
    /// </summary>
    [SOLNOTECApi("schedulingService:AttendeeStatus")]
    public enum SOLNOTECSchedulingServiceAttendeeStatus
    {
        [SOLNOTECApi("Accepted")]
        Accepted,
        [SOLNOTECApi("Declined")]
        Declined,
        [SOLNOTECApi("Tentative")]
        Tentative,
        [SOLNOTECApi("None")]
        None,
    }
}

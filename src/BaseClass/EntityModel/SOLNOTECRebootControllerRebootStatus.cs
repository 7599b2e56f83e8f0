namespace SOLNOTEC.BaseClass.EntityModel
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// Unknown is 0, the value of an unassigned reboot status.
    /// </summary>
    [SOLNOTECApi("rebootController:RebootStatus")]
    public enum SOLNOTECRebootControllerRebootStatus
    {
        Unknown,
        Idle,
        Rebooting,
    }
}

namespace SOLNOTEC.BaseClass.EntityModel
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// FullControl is 0, so an unassigned mode reads as FullControl.
    /// </summary>
    [SOLNOTECApi("powerBank:ControlMode")]
    public enum SOLNOTECPowerBankControlMode
    {
        FullControl,
        CycleOnly,
    }
}

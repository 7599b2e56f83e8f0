/*
 * Power bank control modes FullControl = 0 and CycleOnly = 1.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("powerBank:ControlMode")]
    public enum SOLNOTECPowerBankControlMode
    {
        FullControl,
        CycleOnly,
    }
}

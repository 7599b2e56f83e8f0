/*
 * PoE attachment statuses in which Attached, not Indeterminate, is 0 and so is the default.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("powerOverEthernetPort:AttachmentStatus")]
    public enum SOLNOTECPowerOverEthernetPortAttachmentStatus
    {
        Attached,
        NotAttached,
        Indeterminate,
    }
}

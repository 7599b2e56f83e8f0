namespace SOLNOTEC.BaseClass.EntityModel
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// Attached is 0, so an unset status reads as Attached, not Indeterminate.
    /// </summary>
    [SOLNOTECApi("powerOverEthernetPort:AttachmentStatus")]
    public enum SOLNOTECPowerOverEthernetPortAttachmentStatus
    {
        Attached,
        NotAttached,
        Indeterminate,
    }
}

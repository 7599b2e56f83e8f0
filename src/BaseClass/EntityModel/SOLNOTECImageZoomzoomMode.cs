namespace SOLNOTEC.BaseClass.EntityModel
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// Composite is 0, so an unassigned mode reads as Composite.
    /// </summary>
    [SOLNOTECApi("imageZoom:ZoomMode")]
    public enum SOLNOTECImageZoomZoomMode
    {
        Composite,
        PreferOptical,
        PreferDigital,
        OnlyOptical,
        OnlyDigital,
    }
}

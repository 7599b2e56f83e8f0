namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A cover (shade, curtain, garage door, ...) of a category, optionally with a favourite
    /// position the host can go to and save.
    /// </summary>
    public abstract class SOLNOTECCoverDevice : SOLNOTECTriStateDevice
    {
        public SOLNOTECCoverCat Category { get; set; }
        public bool hasFavorite { get; set; }
        public bool hasSaveFavorite { get; set; }
    }
}

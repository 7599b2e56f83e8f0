namespace SOLNOTEC.BaseClass.EntityModel
{
    /// <summary>
    /// The range the host offers for a value.
    /// </summary>
    public class SOLNOTECRange
    {
        public int min { get; set; }
        public int max { get; set; }
        public int step { get; set; }
    }
}

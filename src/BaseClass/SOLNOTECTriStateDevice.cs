namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A device that opens, closes and, where hasStop, stops. The driver supplies the commands.
    /// </summary>
    public abstract class SOLNOTECTriStateDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECMoveState state { get; set; }
        public bool hasStop { get; set; }
        public bool hasTransition { get; set; }
        public abstract void setOpen();
        public abstract void setClose();
        public virtual void setStop() { }
    }
}

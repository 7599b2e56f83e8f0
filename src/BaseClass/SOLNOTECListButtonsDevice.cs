namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A device driven by a list of buttons: setPress receives the pressed index and the values
    /// that item carries. The driver supplies it.
    /// </summary>
    public abstract class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public abstract void setPress(int index, string[] values);
    }
}

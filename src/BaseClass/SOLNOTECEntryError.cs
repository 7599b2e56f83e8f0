namespace SOLNOTEC.BaseClass
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// none is 0, so an unset error reads as none.
    /// </summary>
    public enum SOLNOTECEntryError
    {
        none,
        jammed,
        objectInPath,
        manuallyStopped,
        unknown,
    }
}

namespace SOLNOTEC.BaseClass
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// unknown is 0, so an unassigned mode reads as unknown.
    /// </summary>
    public enum SOLNOTECSnowMeltMode
    {
        unknown,
        off,
        idle,
        melting,
    }
}

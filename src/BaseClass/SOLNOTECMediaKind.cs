namespace SOLNOTEC.BaseClass
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// none is 0, the value of an unassigned kind.
    /// </summary>
    public enum SOLNOTECMediaKind
    {
        none,
        movie,
        episode,
        music,
        other,
    }
}

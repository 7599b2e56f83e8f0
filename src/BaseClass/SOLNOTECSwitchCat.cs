namespace SOLNOTEC.BaseClass
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// unknown is 0, so an unassigned category reads as unknown.
    /// </summary>
    public enum SOLNOTECSwitchCat
    {
        unknown,
        switched,
        outlet,
    }
}

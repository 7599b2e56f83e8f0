namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A plain relay, without extras; a switch over it reports isPlain.
    /// </summary>
    public abstract class SOLNOTECSimpleRelayDevice : SOLNOTECRelayDevice
    {
    }
}

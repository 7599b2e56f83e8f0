namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Text the host shows for a state.
    /// </summary>
    public static class SOLNOTECDeviceExtensionTextTypes
    {
        public const string Power = "Power";
    }
}

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Icon names the host shows for a state.
    /// </summary>
    public static class SOLNOTECDeviceExtensionIconTypes
    {
        public const string Power = "power";
        public const string Open = "open";
        public const string Close = "close";
    }
}

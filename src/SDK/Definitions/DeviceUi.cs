namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// The UI kinds an extension names in Settings.ui.
    /// </summary>
    public enum DeviceUi
    {
        None,
        TriState,
        Interlock,
    }
}

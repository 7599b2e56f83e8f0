namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Ids of the actions extensions register beside their cores'.
    /// </summary>
    public static class SOLNOTECActions
    {
        public const string GOTOFAVORITE = "gotoFavorite";
        public const string SAVETOFAVORITE = "saveToFavorite";
    }
}

using System.Resources;

namespace SOLNOTEC.SDK.APC.Platform
{
    /// <summary>
    /// The configuration items' tool tips, read from the toolTips resource.
    /// </summary>
    public static class toolTips
    {
        private static readonly ResourceManager resources = new ResourceManager(typeof(toolTips).FullName, typeof(toolTips).Assembly);

        public static string IpIdList => resources.GetString(nameof(IpIdList));
        public static string Username => resources.GetString(nameof(Username));
        public static string Password => resources.GetString(nameof(Password));
    }
}

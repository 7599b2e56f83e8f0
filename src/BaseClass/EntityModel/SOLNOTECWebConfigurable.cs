using Crestron.DeviceDrivers.EntityModel;

namespace SOLNOTEC.BaseClass.EntityModel
{
    /// <summary>
    /// Web configuration data exposed through the API.
    /// </summary>
    [SOLNOTECApi("webConfigurable")]
    public class SOLNOTECWebConfigurable
    {
        /// <summary>
        /// Defaults: hasUrl starts true and url starts empty, so until url is assigned the API
        /// reports a URL as available with no address.
        /// </summary>
        private bool _hasUrl = true;
        private string _url = string.Empty;

        public SOLNOTECWebConfigurable()
        {
        }

        /// <summary>
        /// Gets or sets whether a URL is available.
        /// Accessed by the Simpl# EntityModel via API.
        /// </summary>
        public bool hasUrl
        {
            get { return _hasUrl; }
            set { _hasUrl = value; }
        }

        /// <summary>
        /// Gets or sets the URL.
        /// Accessed by the Simpl# EntityModel via API.
        /// </summary>
        public string url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}

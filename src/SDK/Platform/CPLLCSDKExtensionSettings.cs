/*
 * Plain public fields that describe how an extension presents its device to the host: labels,
 * state texts, icons, prompts, defaults, and which actions and events it offers. The paired
 * constructors set them, and device cores read them.
 */
using SOLNOTEC.BaseClass.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// How an extension presents its device to the host: texts, icons, prompts, defaults and which
    /// actions and events it offers. Plain fields, set by each extension's constructor.
    /// </summary>
    public class CPLLCSDKExtensionSettings
    {
        /// <summary>
        /// Mirrors the testing argument the paired constructors take.
        /// </summary>
        public bool isTesting;
        public string ui;
        public bool hasAuto;
        public string coverType;
        public string uiTitle;
        public string iconClose;
        /// <summary>
        /// textOpen, textClose and textStop label the tri-state actions.
        /// </summary>
        public string textClose;
        public string uiClose;
        /// <summary>
        /// The Feedback texts, with uiOpening and uiClosing, name the tri-state states; a null one
        /// falls back to the state's enum name.
        /// </summary>
        public string uiCloseFeedback;
        public string iconOpen;
        public string textOpen;
        public string uiOpen;
        public string uiOpenFeedback;
        public bool promptScreen;
        public bool promptClick;
        public bool promptFields;
        public bool promptPin;
        public bool promptAuto;
        public bool promptAutoSeconds;
        public bool promptFeedback;
        public bool promptTileOnly;
        public bool promptPolling;
        public bool promptIcons;
        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
        public string defAuto;
        /// <summary>
        /// Unlike every other field here, this one starts true.
        /// </summary>
        public bool hasEvents = true;
        /// <summary>
        /// The paired button list sets this to true.
        /// </summary>
        public bool hasActions;
        public bool hasFeedbackActions;
        public bool eatClick;
        public bool hasUi;
        public bool isDevice;
        public bool useSaveState;
        public bool hasMultiState;
        public string uiClosing;
        public bool hasClose;
        public string iconStop;
        public string textStop;
        public string uiStop;
        public string uiOpening;
        public bool hasOpen;
        public string uiAutoMinutes;
        public string uiAutoSeconds;
        public bool promptStop;
        public bool promptTransition;
        public bool isSerial;
        public bool hasClick;
        public bool hasTileOnly;
        public bool hasPin;
        public bool useOnlyFeedback;
        public bool forceFeedback;
        /// <summary>
        /// The shower converts its reading to Fahrenheit only when this equals Fahrenheit; any
        /// other value shows Celsius.
        /// </summary>
        public SOLNOTECTemperatureScaleUnits tempScale;
    }
}

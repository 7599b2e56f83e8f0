/*
 * Wraps a relay device as a switch entity and adds two extras on top of the shared relay helper:
 * an optional schedule and a list of display entries pushed through nd.setLive. The constructor
 * records whether the relay is a SOLNOTECSimpleRelayDevice, picks normal or feedback actions from
 * asFeedback, and builds a CPLLCSDKDeviceRelay helper. ApplyConfigurationItems completes the
 * helper once eDict is empty, starts polling, applies the schedule flag when a schedule exists,
 * replays the display list and finally raises onApplied. Link and Update forward to the helper and
 * then to the schedule where one is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Platform
   {
   /// <summary>
   ///  CPLLCSDKPairedSwitch is Platform Extension for the creation of a paired Relay DEVICE used in SDK/SSDK SIMPL Programs.
		///  This device is known as Platform Paired due it is paired with User on the Device. It splits the processing of 
		///  the User and Device into a determined pairs connected via the DeviceList.
		/// </summary>
		/// <seealso cref="CPLLCSDKPlatformExtension"/>
		/// <seealso cref="CPLLCSDKSwitch"/>
		/// <seealso cref="CPLLCSDKZone"/>
		/// <seealso cref="CPLLCSDKPairedZone"/>
		/// <seealso cref="CPLLCSDKDeviceRelay"/>
		public class CPLLCSDKPairedSwitch : CPLLCSDKPlatformExtension
		{

      #region Public Constructor

      /// <summary>
      ///   CPLLCSDKPairedSwitch Alternative Constructor for the CPLLCSDKPairedSwitch Class.
		/// </summary>
		/// <param name="owner"><see cref="CPLLCSDKPlatform"/> Owner class reference for platform tasks.</param>
		/// <param name="device"> <see cref="SOLNOTECRelayDevice"/>Paired device reference.</param>
      /// <param name="testing">Flag to indicate whether the extension should be in Testing Mode.</param>
		public CPLLCSDKPairedSwitch (
         CPLLCSDKPlatform       owner,
         SOLNOTECRelayDevice       device,
         bool                   testing = false)
             :
         base (owner, device.ID)
         {

         // Device goes to the base class; _device, set next, is the copy this class and the Relay
         // property read.
         Device = device;

         setDevice (device);

         // Base must be set before the relay helper is constructed with it.
         Base         = this;
         Entity       = this;

         disposeWrapper = disposeProgram;

         // isPlain is true only for the simple relay subtype. It is fixed here, and updateDevice
         // does not recompute it.
         setPlain (device is SOLNOTECSimpleRelayDevice);

         // The module name comes from a shared constant rather than a class-name string.
         _module      = CPLLCSDKModules.UX_SWITCH;

         isTesting    = testing;

         Settings.isTesting = testing;

         UxCategory = DeviceUxCategory.Switch;

         // Default UI and feedback text describe an on/off switch, using power icons and text for
         // both states.
         Settings.ui                = "paired-switch-full";
        
         Settings.iconClose         = SOLNOTECDeviceExtensionIconTypes.Power;
         Settings.textClose         = SOLNOTECDeviceExtensionTextTypes.Power;

         Settings.uiClose           = "paired-switch-off";
         Settings.uiCloseFeedback   = "Off";

         Settings.iconOpen          = SOLNOTECDeviceExtensionIconTypes.Power;
         Settings.textOpen          = SOLNOTECDeviceExtensionTextTypes.Power;

         Settings.uiOpen            = "paired-switch-on";
         Settings.uiOpenFeedback    = "On";


         /** 
          * Component Configurations 
          */
         Settings.promptScreen      = true;

         Settings.promptFields      = true;

         Settings.promptPin         = false;

         Settings.promptAuto        = false;
         Settings.promptAutoSeconds = false;
      
         Settings.promptTransition  = false;

         Settings.promptFeedback    = false;
         Settings.promptTileOnly    = false;

         Settings.promptPolling     = false;

         // Among the optional prompts only icons and fields are offered; pin, auto, transition,
         // feedback, tile-only and polling are off.
         Settings.promptIcons       = true;

         /** 
          * Control Default States 
          */
         Settings.defClick    = false;
         Settings.defFeedback = false;
         Settings.defHome     = false;
         Settings.defRoom     = true;
         // The switch defaults to room and tile-only placement, with click and feedback off.
         Settings.defTileOnly = true;


         // Uses the same comma-separated two-value form as the shade's auto default.
         Settings.defAuto     = @"60000,250";

         /** Platform Extension will not support any Native Events. */
         Settings.hasEvents         = true;
         
         // hasActions and hasFeedbackActions are always opposite, so asFeedback enables exactly
         // one of the two action kinds.
         Settings.hasActions        = !asFeedback;
         Settings.hasFeedbackActions = asFeedback;

         Settings.eatClick          = true;

         /** Establish the device for use. */
         setRelay (new CPLLCSDKDeviceRelay (Base,  currentDevice ()));

         /**
			*  The system will now dynamically configure the
			*  the device based on the user provdied settings.
		   */
		   relay().establishAttributes(ApplyConfigurationItems);

         /** Perform all the Data Driven SDK work */
         relay().establishProperties();
      }

      #endregion
      #region Paired Switch Properties and Methods

      /// <summary>
      /// Each entry is read by index: [0] is the first argument to nd.setLive, [1] is matched
      /// against the title in setDisplay, and [2] holds the current text. Every entry therefore
      /// needs at least three elements.
      /// </summary>
      readonly List<string[]> _displayList = new List<string[]>();

      bool _isPlain;

      /// <summary>
      /// Raised at the end of a full configuration pass, after the display entries are replayed,
      /// with this switch as the argument.
      /// </summary>
      public Action<CPLLCSDKPairedSwitch>    onApplied;

      /// <summary>
      /// Tracks local reference to the device schedule.
      /// </summary>
      SOLNOTECSchedule mSchedule;

      /// <summary>
      /// Read-only outside the class; setPlain is private and called only from the constructor.
      /// </summary>
      public bool isPlain
         {
         get { return _isPlain; }
         }

      private void setPlain (bool value)
         {
         _isPlain = value;
         }

      /// <summary>
      /// Hands in the schedule that switches this relay.
      /// </summary>
      public void setSchedule (SOLNOTECSchedule schedule)
         {
         mSchedule = schedule;
         }

      /// <summary>
      /// Hands in a display entry: { live key, title, text }.
      /// </summary>
      public void addDisplay (string[] entry)
         {
         _displayList.Add (entry);
         }

         /// <summary>
         /// Tracks local reference to the internal device.
         /// </summary>
         SOLNOTECRelayDevice _device;

        /// <summary>
        /// Returns the current relay device, which updateDevice can replace.
        /// </summary>
        private SOLNOTECRelayDevice currentDevice()
        {
            return _device;
        }

        private void setDevice(SOLNOTECRelayDevice value)
        {
            _device = value;
        }

        /// <summary>
        /// Relay exposes the same reference as currentDevice(), so callers see updateDevice
        /// replacements.
        /// </summary>
        public SOLNOTECRelayDevice Relay
         {
            get { return currentDevice (); }
         }

      /// <summary>
      /// Tracks local reference to the Extension device.
      /// </summary>
      CPLLCSDKDeviceRelay _sdkDevice;

        /// <summary>
        /// Returns the relay helper built in the constructor or by updateDevice; most members here
        /// use it without a null check, except deviceEvent.
        /// </summary>
        private CPLLCSDKDeviceRelay relay()
        {
            return _sdkDevice;
        }

        private void setRelay(CPLLCSDKDeviceRelay value)
        {
            _sdkDevice = value;
        }



      #region ToString Override

       /// <summary>
       ///  Overrides ToString to print device's name.
       /// </summary>
        public override string ToString()
        {
            // Uses the current _device's name.
            return @"CPLLCSDKPairedSwitch - " + currentDevice().Name;
        }


      #endregion
      #region CPLLCSDKPlatformExtension Overrides

      /// <summary>
      ///  Updates Internal reference for Device
      /// </summary>
      /// <param name="device"> Device reference to use as the Relay Device for Switch </param> 
		public override void updateDevice (SOLNOTECBaseDevice device)
			{
			// Logs the old device's name before storing the new one. The cast throws
			// InvalidCastException for non-relay devices, and isPlain is left as it was. Device and
			// the helper follow the new device, as the constructor sets them.
			onConsole?.Invoke (@"CPLLCSDKPairedSwitch::" + currentDevice().Name + " - Device is restoring from saved configuration...");

			setDevice((SOLNOTECRelayDevice) device);
			Device = device;
			setRelay (new CPLLCSDKDeviceRelay (Base,  currentDevice ()));

			}


		/// <summary>  
		///  Overrides Link method called when device is completed in osession.
		/// </summary>
      public override void Link() 
         {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Device Link! - {2}",
                                                @"CPLLCSDKPairedSwitch",
                                                currentDevice().Name,
                                                isTesting));

			// _name is refreshed from the current device on every Link.
			_name =  currentDevice().Name;

			// Handlers are attached before the helper links, so it reports through this extension.
			relay().onConsole   = toConsole;
			relay().onException = onException;

			relay().Link ();

         // The schedule, when set, is linked after the relay and gets the same console and
         // exception handlers.
         mSchedule?.Link(toConsole, onException);

			}


      // overriding the ApplyConfigurationItems method to add the properties of our switch SDK.
      protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
      {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Configuration - {2} for Id {3}",
                                                   @"CPLLCSDKPairedSwitch",
                                                   currentDevice().Name,
                                                   action,
                                                   stepId));

         // The SDKConfigData step returns null before the base handler, so the helper, schedule
         // and display are not touched for it.
         if (stepId == SOLNOTECActionProperties.SDKConfigData)
            {
            return null;
            }

         /** We need to call the base first */
         base.ApplyConfigurationItems(action, stepId, values);

         // Once eDict is empty the helper is built in order (attributes, actions, events,
         // initialisation), then updated once before the definition-changed event and onEnd.
         // Polling starts only if the device has it.
         if (eDict.Count == 0)
            {
            // establish the attributes
            relay().RetrieveAttributes();

            // establish the actions
            relay().establishActions();

            // establish the events
            relay().establishEvents();

            relay().handleInitialization();

            relay().update();

            // Raise the necessary events at the end of the process
            base.RaiseDefinitionChangedEvent();
            onEnd();

            if (currentDevice().hasPolling)
               {
               currentDevice().pollingUpdate ();
               }

            // The schedule's enable flag is applied only when a schedule is set and nd.wasReceived
            // reports the Enable Schedule key; otherwise the schedule is left unchanged.
            if (mSchedule != null && nd.wasReceived(@"Enable Schedule"))
            {
               mSchedule.vEnableSchedule(nd.getBool(@"Enable Schedule"));
            }

            // Resends every stored display entry after configuration, before onApplied fires.
            initDisplay();

            /** At this point the Controller has used the Definition to Configure an SDK Device */
            onApplied?.Invoke(this);

            }
         
         // Returned for both the empty and non-empty eDict cases.
         return handleApplyConfigurationItemsReturn();
      }


      /// <summary>
      /// Called when Device Updates.
      /// </summary>
        public override void Update()
        {
            // The relay is updated on every call; the schedule follows only when set.
            relay().update();
            if (mSchedule != null)
            {
             mSchedule.update();
            }
        }

        /// <summary>
        /// Called when Device has Initialized.
        /// </summary>
        public override void onInitialize() => relay().updateUIInitialize();

        /// <summary>
        /// Called when Device Updates the Interactive UI.
        /// </summary>
        public override void onUpdate() => relay().updateUI();
        

		/// <summary>
		/// Logs the event name, then returns the helper's answer. It returns false when relay() is
		/// null.
		/// </summary>
		public bool deviceEvent (string name)
			{

			onConsole?.Invoke(@"CPLLCSDKPairedSwitch::" + currentDevice().Name + " - Event = " + name);

			return relay()?.deviceEvent(name) ?? false;
			}

      /// <summary>
      /// Controls Scheduled Control Display interactive and restore functions.
      /// </summary>
		public void setDisplay (string title, string text)
			{
			onConsole?.Invoke(@"CPLLCSDKPairedSwitch::" + currentDevice().Name + " - Set Display = " + title + " , Text = " + text + ".");

			// Lookup is by title in element [1]. With duplicate titles only the first entry
			// changes, and an unknown title returns without storing or sending anything.
			string[] item = _displayList.FirstOrDefault(e => e[1] == title);

			if (item is null)
			{
				return;
			}

            // A null text is stored as an empty string, so initDisplay never replays a null.
            item[2] = text ?? string.Empty;

			// The text is sent at once and also kept in the entry, so the next initDisplay sends
			// the latest value.
			nd?.setLive(item[0], item[2]);

			}

		private void initDisplay ()
			{
			// Called after configuration; with an empty list it only logs a count of zero.
			onConsole?.Invoke(String.Format(@"[{0}-{1}] Monitors Count = {2}",
                                                @"CPLLCSDKPairedSwitch",
                                                currentDevice().Name,
                                                _displayList.Count));

			// Replays each entry's stored text under its element [0], in list order.
			foreach (string[] item in _displayList)
            {
                nd?.setLive(item[0], item[2]);
            }
			}

      #endregion


      #endregion


      #region disposeProgram

      /// <summary>
      /// Function that should performany cleanup required before driver unload.
      /// </summary>
      private void disposeProgram() => relay()?.Dispose();

      #endregion
   }
}

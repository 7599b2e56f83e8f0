/*
 * Wraps a relay device as a sensor zone entity with events and no actions of either kind. The
 * constructor sets Engaged and Not Engaged feedback text with open and close icons, leaves the UI
 * control names empty, and builds the same CPLLCSDKDeviceRelay helper type the switch uses.
 * ApplyConfigurationItems completes the helper once eDict is empty after the base call, updates it
 * once, and starts a poll when the device polls. Link, the update hooks and disposal all forward
 * to that helper.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;

using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Platform
   {
   /// <summary>
   ///  CPLLCSDKPairedZone is Platform Extension for the creation of a paired Relay DEVICE used in SDK/SSDK SIMPL Programs.
		///  This device is known as Platform Paired due it is paired with User on the Device. It splits the processing of 
		///  the User and Device into a determined pairs connected via the DeviceList.
		/// </summary>
		/// <seealso cref="CPLLCSDKPlatformExtension"/>
		/// <seealso cref="CPLLCSDKSwitch"/>
		/// <seealso cref="CPLLCSDKZone"/>
		/// <seealso cref="CPLLCSDKPairedSwitch"/>
		/// <seealso cref="CPLLCSDKDeviceRelay"/>
		public class CPLLCSDKPairedZone : CPLLCSDKPlatformExtension
      {

      #region Public Constructor

      /// <summary>
      ///   CPLLCSDKPairedZone Alternative Constructor for the CPLLCSDKPairedZone Class.
		/// </summary>
		/// <param name="owner"><see cref="CPLLCSDKPlatform"/> Owner class reference for platform tasks.</param>
		/// <param name="device"> <see cref="SOLNOTECRelayDevice"/>Paired device reference.</param>
      /// <param name="testing">Flag to indicate whether the extension should be in Testing Mode.</param>
		public CPLLCSDKPairedZone (
         CPLLCSDKPlatform       owner,
         SOLNOTECRelayDevice       device,
         bool                   testing = false)
             :
         base (owner, device.ID)
         {

         // The base class receives Device; the private _device set next is what this class reads.
         Device = device;

         setDevice (device);

         // Base is set before the relay helper, which is constructed with it.
         Base         = this;
         Entity       = this;

         disposeWrapper = disposeProgram;

         _module      = @"CPLLCSDKPairedZone";

         isTesting    = testing;

         Settings.isTesting = testing;

         // Sensor is the UX category, and hasAuto is turned off on the next line.
         UxCategory = DeviceUxCategory.Sensor;

         Settings.ui                = "paired-toggle-basic";

         Settings.hasAuto           = false;

         Settings.coverType         = "Zone";
         Settings.uiTitle           = "Zone";
        
         Settings.iconClose         = SOLNOTECDeviceExtensionIconTypes.Close;
         // Not Engaged is the close-state text and Engaged the open-state text, with matching
         // feedback labels below.
         Settings.textClose         = "Not Engaged";

         // uiClose and uiOpen are empty strings, while their feedback labels are set.
         Settings.uiClose           = String.Empty;
         Settings.uiCloseFeedback   = "Not Engaged";

         Settings.iconOpen          = SOLNOTECDeviceExtensionIconTypes.Open;
         Settings.textOpen          = "Engaged";

         Settings.uiOpen            = String.Empty;
         Settings.uiOpenFeedback    = "Engaged";


         /** 
          * Component Configurations 
          */
         Settings.promptScreen      = true;
         Settings.promptClick       = false;
         Settings.promptFields      = true;

         Settings.promptPin         = false;

         Settings.promptAuto        = false;
         Settings.promptAutoSeconds = false;
      
         Settings.promptFeedback    = false;
         Settings.promptTileOnly    = false;

         Settings.promptPolling     = false;

         // Icons and fields are the only optional prompts offered apart from the screen prompt.
         Settings.promptIcons       = true;

         /** 
          * Control Default States 
          */
         Settings.defClick    = false;
         Settings.defFeedback = false;
         Settings.defHome     = false;
         Settings.defRoom     = true;
         // Defaults place the zone in the room and as tile-only, with click and feedback off.
         Settings.defTileOnly = true;


         // Same two-value form as the switch's auto default, even though hasAuto is false here.
         Settings.defAuto     = @"60000,250";

         /** Platform Extension will not support any Native Events. */
         Settings.hasEvents         = true;
         
         // Both action kinds are off, unlike the switch, which always enables one of them; events
         // stay enabled.
         Settings.hasActions        = false;
         Settings.hasFeedbackActions = false;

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
      #region Current Device Reference

         /// <summary>
         /// Tracks local reference to the internal device.
         /// </summary>
         SOLNOTECRelayDevice _device;

        /// <summary>
        /// Returns the current relay device, which updateDevice may have replaced.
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
      /// Tracks local reference to the ZoneDevice.
      /// </summary>
      CPLLCSDKDeviceRelay _sdkDevice;

        /// <summary>
        /// Returns the relay helper set in the constructor or by updateDevice; the forwarding
        /// members use it without a null check.
        /// </summary>
        private CPLLCSDKDeviceRelay relay()
        {
            return _sdkDevice;
        }

        private void setRelay(CPLLCSDKDeviceRelay value)
        {
            _sdkDevice = value;
        }




      #endregion
      #region ToString Override

       /// <summary>
       ///  Overrides ToString to print device's name.
       /// </summary>
        public override string ToString()
        {
            // Uses the current _device's name.
            return @"CPLLCSDKPairedZone - " + currentDevice().Name;
        }


      #endregion
      #region CPLLCSDKPlatformExtension Overrides

      /// <summary>
      ///  Updates Internal reference for Device
      /// </summary>
      /// <param name="device"> Device reference to use as the Relay Device for Zone </param> 
		public override void updateDevice (SOLNOTECBaseDevice device)
			{
			// Logs the outgoing device before storing the new one. The cast throws
			// InvalidCastException for a non-relay device. Device and the helper follow the new
			// device, as the constructor sets them.
			onConsole?.Invoke (@"CPLLCSDKZone::" + currentDevice().Name + " - Device is restoring from saved configuration...");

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
                                                @"CPLLCSDKPairedZone",
                                                currentDevice().Name,
                                                isTesting));

         // _name follows the current device on each Link.
         _name = currentDevice().Name;


         // Console and exception handlers reach the helper before its Link runs; an exception from
         // that Link is not caught here.
         relay().onConsole   = toConsole;
         relay().onException = onException;

         relay().Link ();

			}


      // overriding the ApplyConfigurationItems method to add the properties of our switch SDK.
      protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
      {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Configuration - {2} for Id {3}",
                                                   @"CPLLCSDKPairedZone",
                                                   currentDevice().Name,

                                                   action,
                                                   stepId));

         // The SDKConfigData step returns null before the base handler, so no zone setup runs for
         // it.
         if (stepId == SOLNOTECActionProperties.SDKConfigData)
            {
            return null;
            }


         /** We need to call the base first */
         base.ApplyConfigurationItems(action, stepId, values);

         // Setup waits for an empty eDict after the base call, then builds attributes, actions and
         // events and initialises the helper.
         if (eDict.Count == 0)
            {
            // establish the attributes
            relay().RetrieveAttributes();

            // establish the actions
            relay().establishActions();

            // establish the events
            relay().establishEvents();

            relay().handleInitialization();

            // The helper is updated once before the definition-changed event and onEnd.
            relay().update();

            // Raise the necessary events at the end of the process
            base.RaiseDefinitionChangedEvent();
            onEnd();

            // Polling starts last, and only when the device reports hasPolling.
            if (currentDevice().hasPolling)
               {
               currentDevice().pollingUpdate ();
               }

            }

         // Returns the base helper's result whether or not eDict was empty.
         return handleApplyConfigurationItemsReturn();
      }


      /// <summary>
      /// Called when Device Updates.
      /// </summary>
      public override void Update() => relay ().update ();

      /// <summary>
      /// Called when Device has Initialized.
      /// </summary>
      public override void onInitialize() => relay().updateUIInitialize();

      /// <summary>
      /// Called when Device Updates the Interactive UI.
      /// </summary>
      public override void onUpdate() => relay().updateUI();

 

      #endregion

      #region disposeProgram

      /// <summary>
      /// Function that should performany cleanup required before driver unload.
      /// </summary>
      private void disposeProgram() => relay()?.Dispose();

      #endregion

   }
}

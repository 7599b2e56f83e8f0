/*
 * Wraps a snow-melt device as a configurable heater entity in the Other UX category. The
 * constructor sets heater titles and snowflake and heater icons, turns on the pin prompt and room
 * placement while the other optional prompts stay off, and then builds a CPLLCSDKDeviceSnowMelt
 * helper from Base and the device, rebuilt when updateDevice replaces the device. Every later
 * lifecycle call forwards to that helper. Link
 * wires logging before linking it, ApplyConfigurationItems completes it once eDict is empty after
 * the base handler, and update, initialise and dispose delegate to it.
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
   ///   CPLLCSDKPairedSnowMelt is the paired counterpart of CPLLCSDKSnowMelt.
	/// </summary>
	/// <seealso cref="CPLLCSDKPlatformExtension"/>
	/// <seealso cref="CPLLCSDKSnowMelt"/>
	/// <seealso cref="CPLLCSDKDeviceSnowMelt"/>
   public class CPLLCSDKPairedSnowMelt : CPLLCSDKPlatformExtension
   {

      #region Public Paired SnowMelt Constructor

      /// <summary>
      ///   CPLLCSDKPairedSnowMelt Alternative Constructor for the CPLLCSDKPairedSnowMelt Class.
		/// </summary>
		/// <param name="owner"><see cref="CPLLCSDKPlatform"/> Owner class reference for platform tasks.</param>
		/// <param name="device"> <see cref="SOLNOTECSnowMeltDevice"/>Paired device reference.</param>
      /// <param name="testing">Flag to indicate whether the extension should be in Testing Mode.</param>
		public CPLLCSDKPairedSnowMelt (
         CPLLCSDKPlatform       owner,
         SOLNOTECSnowMeltDevice    device, 
         bool                   testing = false)
             :
         base (owner, device.ID)
         {

         // The base class gets Device, while the private _device set on the next line is what the
         // rest of this class reads.
         Device = device;

         setDevice (device);

         // Base has to be assigned before the helper is constructed, because the helper takes Base
         // as its owner.
         Base         = this;
         Entity       = this;

         // Routes driver-unload cleanup from the base class to disposeProgram.
         disposeWrapper = disposeProgram;

         _module      = @"CPLLCSDKPairedSnowMelt";

         isTesting    = testing;

         Settings.isTesting = testing;

         // Other is used as the UX category, and coverType and uiTitle below both read Heater.
         UxCategory = DeviceUxCategory.Other;

			/** Platform specific settings for .... Paired SnowMelt  */   
			Settings.ui                = "paired-pressandlift-snowmelt";

         Settings.coverType         = "Heater";
         Settings.uiTitle           = "Heater";

         /** Platform specific Extensions for Dynamic configuration of Device */
         Settings.isDevice          = true;

         /** Close specific default properties... */
         Settings.iconClose         = "snowflake";
         // Icons are set even though promptIcons is false, so these values are used without an
         // icon prompt.
         Settings.iconOpen          = "heater";


         /** Prompt configs... */
         Settings.promptScreen      = true;
         Settings.promptClick       = false;
         Settings.promptFields      = false;

         // promptPin is the one optional prompt enabled; click, fields, auto, feedback, tile-only,
         // polling and icons are all off.
         Settings.promptPin         = true;

         Settings.promptAuto        = false;
         Settings.promptAutoSeconds = false;
      
         Settings.promptFeedback    = false;
         Settings.promptTileOnly    = false;

         Settings.promptPolling     = false;

         Settings.promptIcons       = false;

         /** 
          * Control Default States 
          */
         Settings.defHome     = false;
         // Defaults place the entity in the room and not on home.
         Settings.defRoom     = true;

         Settings.useOnlyFeedback = false;
         Settings.forceFeedback   = false;

         // Actions and events are both enabled, matching the establishActions and establishEvents
         // calls made during configuration.
         Settings.hasActions = true;
         Settings.hasEvents = true;

         /** Establish the device for use. */
         setDeviceSnowMelt (new CPLLCSDKDeviceSnowMelt (Base,  currentDevice ()));

         /**
			*  The system will now dynamically configure the
			*  the device based on the user provdied settings.
		   */
		  deviceSnowMelt().establishAttributes(ApplyConfigurationItems);

        /** Perform all the Data Driven SDK work */
        deviceSnowMelt().establishProperties();


   }

      #endregion
      #region Current Device Reference

      /// <summary>
      /// Tracks local reference to the internal device.
      /// </summary>
      SOLNOTECSnowMeltDevice _device;

        /// <summary>
        /// Returns the current snow-melt device, which updateDevice can replace.
        /// </summary>
        private SOLNOTECSnowMeltDevice currentDevice()
        {
            return _device;
        }

        private void setDevice(SOLNOTECSnowMeltDevice value)
        {
            _device = value;
        }

      /// <summary>
      /// Tracks local reference to the SnowMeltDevice.
      /// </summary>
      CPLLCSDKDeviceSnowMelt _sdkDevice;

        /// <summary>
        /// Returns the helper built in the constructor or by updateDevice; nothing here clears it,
        /// so callers use it without a null check.
        /// </summary>
        private CPLLCSDKDeviceSnowMelt deviceSnowMelt()
        {
            return _sdkDevice;
        }

        private void setDeviceSnowMelt(CPLLCSDKDeviceSnowMelt value)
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
            // Built from the current _device on each call.
            return @"CPLLCSDKPairedSnowMelt - " + currentDevice().Name;
        }


      #endregion
      #region CPLLCSDKPlatformExtension Overrides

      /// <summary>
      ///  Updates Internal reference for Device
      /// </summary>
      /// <param name="device"> Device reference to use as the Snow Melt Device </param> 
		public override void updateDevice (SOLNOTECBaseDevice device)
			{
			// Logs the outgoing device's name, because the replacement is stored afterwards. A
			// device of another type makes the cast throw InvalidCastException. Device and the
			// helper follow the new device, as the constructor sets them.
			onConsole?.Invoke (@"CPLLCSDKPairedSnowMelt::" + currentDevice().Name + " - Device is restoring from saved configuration...");

			setDevice((SOLNOTECSnowMeltDevice) device);
			Device = device;
			setDeviceSnowMelt (new CPLLCSDKDeviceSnowMelt (Base,  currentDevice ()));

			}

		/// <summary>  
		///  Overrides Link method called when device is completed in osession.
		/// </summary>
      public override void Link() 
         {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Device Link! - {2}",
                                                @"CPLLCSDKPairedSnowMelt",
                                                currentDevice().Name,
                                                isTesting));

         // _name is refreshed from the current device each time Link runs.
         _name = currentDevice().Name;


         // Console and exception handlers must reach the helper before its Link call. Nothing here
         // catches an exception thrown by that Link.
         deviceSnowMelt().onConsole   = toConsole;
         deviceSnowMelt().onException = onException;

         deviceSnowMelt().Link ();

			}


      // overriding the ApplyConfigurationItems method to add the properties of our switch SDK.
      protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
      {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Configuration - {2} for Id {3}",
                                                   @"CPLLCSDKPairedSnowMelt",
                                                   currentDevice().Name,

                                                   action,
                                                   stepId));

         // Returning null for the SDKConfigData step skips the base handler and all helper setup.
         if (stepId == SOLNOTECActionProperties.SDKConfigData)
            {
            return null;
            }

         /** We need to call the base first */
         base.ApplyConfigurationItems(action, stepId, values);

         // Setup waits until eDict is empty after the base call. It then retrieves attributes,
         // builds actions and events, initialises the helper, raises the definition change and
         // calls onEnd. No polling is started.
         if (eDict.Count == 0)
            {
            // establish the attributes
            deviceSnowMelt().RetrieveAttributes();

            // establish the actions
            deviceSnowMelt().establishActions();

            // establish the events
            deviceSnowMelt().establishEvents();

            deviceSnowMelt().handleInitialization();
         
            // Raise the necessary events at the end of the process
            base.RaiseDefinitionChangedEvent();
            onEnd();
            }

         // Both the empty and non-empty eDict cases return the base helper's result.
         return handleApplyConfigurationItemsReturn();
      }


      /// <summary>
      /// Called Update() for entity.
      /// </summary>
      public override void Update() => deviceSnowMelt ().update ();

      /// <summary>
      /// Called when Device has Initialized.
      /// </summary>
      public override void onInitialize() => deviceSnowMelt().updateUIInitialize();

      /// <summary>
      /// Called when Device Updates.
      /// </summary>
      public override void onUpdate() => deviceSnowMelt().updateUI();

      #endregion



      #region disposeProgram

      /// <summary>
      /// Function that should performany cleanup required before driver unload.
      /// </summary>
      private void disposeProgram() => deviceSnowMelt()?.Dispose();

      #endregion

   }
}

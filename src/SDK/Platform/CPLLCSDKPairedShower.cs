/*
 * Wraps a shower device as a configurable entity in the Other UX category. The constructor fills
 * Settings with fixed defaults: the pin prompt is on, the auto, feedback, polling and icon prompts
 * are off, and actions and events are enabled. It then builds a CPLLCSDKDeviceShower helper from
 * Base and the device (rebuilt when updateDevice replaces the device) and registers
 * ApplyConfigurationItems for attribute setup. After that the class only forwards to the helper.
 * Link hands it the logging and exception handlers, ApplyConfigurationItems builds attributes,
 * actions and events once eDict is empty, and the update and dispose members delegate to it.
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
   ///   CPLLCSDKPairedShower is the paired counterpart of CPLLCSDKShower.
	/// </summary>
	/// <seealso cref="CPLLCSDKPlatformExtension"/>
	/// <seealso cref="CPLLCSDKShower"/>
	/// <seealso cref="CPLLCSDKDeviceShower"/>
   public class CPLLCSDKPairedShower : CPLLCSDKPlatformExtension
   {

      #region Public Paired Shower Constructor

      /// <summary>
      ///   CPLLCSDKPairedShower Alternative Constructor for the CPLLCSDKPairedShower Class.
		/// </summary>
		/// <param name="owner"><see cref="CPLLCSDKPlatform"/> Owner class reference for platform tasks.</param>
		/// <param name="device"> <see cref="SOLNOTECShowerDevice"/>Paired device reference.</param>
      /// <param name="testing">Flag to indicate whether the extension should be in Testing Mode.</param>
		public CPLLCSDKPairedShower (
         CPLLCSDKPlatform       owner,
         SOLNOTECShowerDevice      device, 
         bool                   testing = false)
             :
         base (owner, device.ID)
         {

         // Device goes to the base class; _device, set next through setDevice,
         // is the copy this class reads.
         Device = device;

         setDevice (device);

         // Base must be set before the helper below is built, because the helper receives Base.
         Base         = this;
         Entity       = this;

         // disposeWrapper lets the base class call disposeProgram, which disposes the shower
         // helper.
         disposeWrapper = disposeProgram;

         _module      = @"CPLLCSDKPairedShower";

         isTesting    = testing;

         Settings.isTesting = testing;

         UxCategory = DeviceUxCategory.Other;

         // The owner's tempScale is read once, here in the constructor.
         Settings.tempScale = owner.tempScale;

			/** Platform specific settings for .... Paired Shower  */   
			Settings.ui                = "Shower";

         Settings.coverType         = "Shower";
         Settings.uiTitle           = "Shower";

         /** Platform specific Extensions for Dynamic configuration of Device */
         Settings.isDevice          = true;

         /** Close specific default properties... */
         Settings.iconClose         = "";
         // Both icons are empty strings, in line with promptIcons being false below.
         Settings.iconOpen          = "";


         /** Prompt configs... */
         Settings.promptScreen      = true;
         Settings.promptClick       = false;
         Settings.promptFields      = false;

         // Apart from promptScreen, pin is the only prompt this constructor turns on.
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
         // The entity defaults to room placement rather than home.
         Settings.defRoom     = true;

         Settings.useOnlyFeedback = false;
         Settings.forceFeedback   = false;

         // hasActions and hasEvents are on, matching the establishActions and establishEvents
         // calls in ApplyConfigurationItems.
         Settings.hasActions = true;
         Settings.hasEvents = true;

         /** Establish the device for use. */
         setDeviceShower (new CPLLCSDKDeviceShower (Base,  currentDevice ()));

         /**
			*  The system will now dynamically configure the
			*  the device based on the user provdied settings.
		   */
		  deviceShower().establishAttributes(ApplyConfigurationItems);

        /** Perform all the Data Driven SDK work */
        deviceShower().establishProperties();


   }

      #endregion
      #region Current Device Reference

      /// <summary>
      /// Tracks local reference to the internal device.
      /// </summary>
      SOLNOTECShowerDevice _device;

        /// <summary>
        /// Returns the paired device, which updateDevice may have swapped.
        /// </summary>
        private SOLNOTECShowerDevice currentDevice()
        {
            return _device;
        }

        private void setDevice(SOLNOTECShowerDevice value)
        {
            _device = value;
        }

      /// <summary>
      /// Tracks local reference to the ShowerDevice.
      /// </summary>
      CPLLCSDKDeviceShower _sdkDevice;

        /// <summary>
        /// Returns the shower helper. It is set in the constructor and by updateDevice and never
        /// cleared here, so the forwarding members use it without a null check.
        /// </summary>
        private CPLLCSDKDeviceShower deviceShower()
        {
            return _sdkDevice;
        }

        private void setDeviceShower(CPLLCSDKDeviceShower value)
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
            // Uses the current _device, so the name follows any updateDevice replacement.
            return @"CPLLCSDKPairedShower - " + currentDevice().Name;
        }


      #endregion
      #region CPLLCSDKPlatformExtension Overrides

      /// <summary>
      ///  Updates Internal reference for Device
      /// </summary>
      /// <param name="device"> Device reference to use as the Shower Device </param> 
		public override void updateDevice (SOLNOTECBaseDevice device)
			{

         // The message names the device being replaced, since the new one is stored only after
         // logging. The cast throws InvalidCastException for other device types. Device and the
         // helper follow the new device, as the constructor sets them.
         onConsole?.Invoke (@"CPLLCSDKPairedShower::" + currentDevice().Name + " - Device is restoring from saved configuration...");

			setDevice((SOLNOTECShowerDevice) device);
			Device = device;
			setDeviceShower (new CPLLCSDKDeviceShower (Base,  currentDevice ()));

			}

		/// <summary>  
		///  Overrides Link method called when device is completed in osession.
		/// </summary>
      public override void Link() 
         {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Device Link! - {2}",
                                                @"CPLLCSDKPairedShower",
                                                currentDevice().Name,
                                                isTesting));

         // _name takes the current device's name on each Link.
         _name = currentDevice().Name;


         // The handlers are attached before the helper's Link, so its output goes to this
         // extension's console and exception callbacks. Exceptions from Link are not caught here.
         deviceShower().onConsole   = toConsole;
         deviceShower().onException = onException;

         deviceShower().Link ();

			}


      // overriding the ApplyConfigurationItems method to add the properties of our switch SDK.
      protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
      {
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Configuration - {2} for Id {3}",
                                                   @"CPLLCSDKPairedShower",
                                                   currentDevice().Name,

                                                   action,
                                                   stepId));

         // The SDKConfigData step returns null before the base handler runs, so it reports no
         // errors and triggers no setup.
         if (stepId == SOLNOTECActionProperties.SDKConfigData)
            {
            return null;
            }


         /** We need to call the base first */
         base.ApplyConfigurationItems(action, stepId, values);

         // Setup runs only when eDict is empty after the base call: attributes, actions and events
         // in that order, then initialisation, the definition-changed event and onEnd. This driver
         // has no polling step.
         if (eDict.Count == 0)
            {
            // establish the attributes
            deviceShower().RetrieveAttributes();

            // establish the actions
            deviceShower().establishActions();

            // establish the events
            deviceShower().establishEvents();

            deviceShower().handleInitialization();
         
            // Raise the necessary events at the end of the process
            base.RaiseDefinitionChangedEvent();
            onEnd();
            }

         // The return value comes from the base helper whether or not eDict was empty.
         return handleApplyConfigurationItemsReturn();
      }


      /// <summary>
      /// Called Update() for entity.
      /// </summary>
      public override void Update() => deviceShower ().update ();

      /// <summary>
      /// Called when Device has Initialized.
      /// </summary>
      public override void onInitialize() => deviceShower().updateUIInitialize();

      /// <summary>
      /// Called when Device Updates.
      /// </summary>
      public override void onUpdate() => deviceShower().updateUI();

      #endregion



      #region disposeProgram

      /// <summary>
      /// Function that should performany cleanup required before driver unload.
      /// </summary>
      private void disposeProgram() => deviceShower()?.Dispose();

      #endregion

   }
}

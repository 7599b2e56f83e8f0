/*
 * Wraps a tri-state device as a configurable shade entity, in one of two modes fixed by the
 * constructor. By default it fills Settings with press-and-lift shade defaults and builds a
 * CPLLCSDKDeviceTriState helper. Native mode is used only when native is true and the device is a
 * SOLNOTECCoverDevice: most UI features are switched off and a CPLLCSDKDeviceShade helper is built
 * instead. Exactly one of the two helper fields is ever set, and every later override tests
 * deviceCover() for null to decide which helper to forward to. Configuration arrives through
 * ApplyConfigurationItems, which finishes helper setup only once eDict is empty after the base
 * call.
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
   ///   CPLLCSDKPairedShade is the paired counterpart of CPLLCSDKShade.
	/// </summary>
	/// <seealso cref="CPLLCSDKPlatformExtension"/>
	/// <seealso cref="CPLLCSDKShade"/>
	/// <seealso cref="CPLLCSDKDeviceShade"/>
   /// <seealso cref="CPLLCSDKDeviceTriState"/>
   public class CPLLCSDKPairedShade : CPLLCSDKPlatformExtension
   {

      #region Public Paired Shade Constructor

      /// <summary>
      ///   CPLLCSDKPairedShade Alternative Constructor for the CPLLCSDKPairedShade Class.
		/// </summary>
		/// <param name="owner"><see cref="CPLLCSDKPlatform"/> Owner class reference for platform tasks.</param>
		/// <param name="device"> <see cref="SOLNOTECTriStateDevice"/>Paired device reference.</param>
      /// <param name="testing">Flag to indicate whether the extension should be in Testing Mode.</param>
      /// <param name="native">Flag to indicate whether the shade should use Com ... Position capabilities from its native paired device.</param>
      /// <param name="position">Flag to indicate whether the native shade has a position setting.</param>
      public CPLLCSDKPairedShade (
         CPLLCSDKPlatform       owner,
         SOLNOTECTriStateDevice    device,
         bool                   testing  = false,
         bool                   native   = false,
         bool                   position = false)
             :
         base (owner, device.ID)
         {

         // Device feeds the base class, while the setDevice call below stores the same object
         // in _device, which is the only copy the rest of this class reads.
         Device = device;

         setDevice (device);

         // Base has to be set before any helper is built, because the tri-state helper is
         // constructed with Base as its owner.
         Base         = this;
         Entity       = this;

         // disposeWrapper hands disposeProgram to the base class, which is how the helpers get
         // disposed.
         disposeWrapper = disposeProgram;

         _module      = @"CPLLCSDKPairedShade";

         // isTesting and Settings.isTesting are kept equal; Link logs isTesting.
         isTesting = testing;

         Settings.isTesting = testing;

         UxCategory = DeviceUxCategory.Shade;

         // Native mode needs both the flag and a cover device; a plain tri-state device with
         // native true falls through to the defaults below. The early return skips all of those
         // defaults, so in native mode Settings holds only the base values plus what
         // reloadDevice writes for the cover, and _driver stays null.
         if (native && device is SOLNOTECCoverDevice coverDevice)
            {
            reloadDevice (coverDevice, position);

            // Returning here also skips establishProperties, which only the tri-state path calls.
            return;
            }

			/** Platform specific settings for .... Paired Shade  */   
			Settings.ui                = "paired-pressandlift-shade";

         // hasAuto pairs with the promptAuto, promptAutoSeconds and defAuto values set later in
         // this constructor.
         Settings.hasAuto           = true;
         Settings.coverType         = "Shade";
         Settings.uiTitle           = "paired-pressandlift-title";

         /** Platform specific Extensions for Dynamic configuration of Device */
         Settings.isDevice          = true;

         /** Close specific default properties... */
         Settings.iconClose         = "lowerbottom";
         // textClose and textOpen hold newline-separated entries, each starting with a hyphen; the
         // two lists differ only in their first entry.
         Settings.textClose         = "-close\n-shade\n-drapery\n-blind\n-screen";
         Settings.uiClose           = "paired-pressandlift-shade-close";
         Settings.uiCloseFeedback   = "Closed";
         // uiClosing and uiOpening separate their three labels with lines of three equals signs.
         Settings.uiClosing         = "Lowering\n===\nClosing\n===\nRetracting";

         Settings.hasClose          = true;

         /** Stop specific default properties... */
         Settings.iconStop          = "control";
         Settings.textStop          = "-stop";
         Settings.uiStop            = "paired-pressandlift-shade-stop";

         /** Open specific default properties... */
         Settings.uiOpening         = "Raising\n===\nOpening\n===\nExtending";
         Settings.iconOpen          = "raisetop";
         Settings.textOpen          = "-open\n-shade\n-drapery\n-blind\n-screen";
         Settings.uiOpen            = "paired-pressandlift-shade-open";
         Settings.uiOpenFeedback    = "Open";
         Settings.hasOpen           = true;

         /** For a Press and Lift, Stop does not require POST Cycle... */
         Settings.uiAutoMinutes     = "paired-pressandlift-auto-minutes";
         Settings.uiAutoSeconds     = "paired-pressandlift-auto-seconds";

         /** Prompt configs... */
         Settings.promptScreen      = true;
         Settings.promptFields      = true;

         Settings.promptAuto        = true;
         Settings.promptAutoSeconds = true;
      
         // promptStop follows device.hasStop, while every other prompt here has a fixed value.
         Settings.promptStop        = device.hasStop;

         Settings.promptTransition  = true;

         Settings.promptIcons       = true;

         /** Defaults for auto of 2 minutes at 250ms refresh rate */
         Settings.defAuto           = "120000,250";


         /** Establish the device for use. */
         setDeviceShade (new CPLLCSDKDeviceTriState (Base,  currentDevice ()));

          /**
			*  The system will now dynamically configure the
			*  the device based on the user provdied settings.
		   */
		  deviceShade().establishAttributes(ApplyConfigurationItems);

        /** Perform all the Data Driven SDK work */
        deviceShade().establishProperties();


   }

      #endregion
      #region Current Device Reference

      /// <summary>
      /// Tracks local reference to the internal device.
      /// </summary>
      SOLNOTECTriStateDevice _device;

        /// <summary>
        /// Returns the paired tri-state device, which updateDevice may have replaced since
        /// construction.
        /// </summary>
        private SOLNOTECTriStateDevice currentDevice()
        {
            return _device;
        }

        private void setDevice(SOLNOTECTriStateDevice value)
        {
            _device = value;
        }

        #region Device
        /// <summary>
        /// Tracks local reference to the Driver model.
        /// </summary>
        CPLLCSDKDeviceTriState _driver;

        /// <summary>
        /// Returns the tri-state helper. It is null in native mode, so the members here reach it
        /// only after finding deviceCover() null.
        /// </summary>
        private CPLLCSDKDeviceTriState deviceShade()
        {
            return _driver;
        }

        private void setDeviceShade(CPLLCSDKDeviceTriState value)
        {
            _driver = value;
        }
        #endregion


      /// <summary>
      /// Tracks local reference to the shade default subtask.
      /// </summary>
      CPLLCSDKDeviceShade _sdkDevice;

      /// <summary>
      /// Returns the native shade helper, which is non-null only in native mode. Its null check is
      /// how each override chooses between the two modes.
      /// </summary>
      private CPLLCSDKDeviceShade deviceCover ()
         {
         return _sdkDevice;
         }

      private void setDeviceCover (CPLLCSDKDeviceShade value)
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
            // Reads the current _device, so after updateDevice the name shown is the
            // replacement's.
            return @"CPLLCSDKPairedShade - " + currentDevice().Name;
        }


      #endregion
      #region Private Reload Method

      /// <summary>
      /// Native-mode setup, called only from the constructor. It logs the position flag and the
      /// cover's hasTransition, turns off serial use, actions, events, UI, click, tile-only and pin
      /// along with their defaults, then builds a CPLLCSDKDeviceShade over the cover device.
      /// </summary>
      void reloadDevice (SOLNOTECCoverDevice device, bool position)
         {
         onConsole?.Invoke (String.Format(@"[{0}-{1}] Native Cover - {2} has Transition = {3}", 
                                                   @"CPLLCSDKPairedShade",
                                                   device.Name,
                                                   position, 
                                                   device.hasTransition));

			/** Platform specific settings for .... Paired Shade  */   
         Settings.isSerial    = false;
         Settings.isDevice    = true;
         Settings.coverType   = "Shade";

         Settings.hasActions  = false;
         Settings.hasEvents   = false;
         Settings.hasUi       = false;
         Settings.hasClick    = false;
         
         Settings.hasTileOnly = false;
         Settings.hasPin      = false;

         Settings.defHome     = false;
         Settings.defRoom     = false;
         Settings.defClick    = false;
         Settings.defFeedback = false;
         Settings.defTileOnly = false;

         // In this method transition is the only prompt that depends on the device; it follows the
         // cover's hasTransition.
         Settings.promptTransition = device.hasTransition;
         
         /** With Deferred Properties as we are native we need to reset the property list again */
         removePropertiesUI ();
			
         /** Device Shade is native to make sure its not instanced */
         setDeviceCover (new CPLLCSDKDeviceShade (this, device));

         /** Add the position setting */
         deviceCover ().hasPosition = position;
      
          // establish the attributes
          deviceCover().establishAttributes(ApplyConfigurationItems);
         }


      #endregion
      #region CPLLCSDKPlatformExtension Overrides

      /// <summary>
      ///  Updates Internal reference for Device
      /// </summary>
      /// <param name="device"> Device reference to use as the Tri-State Device for Shade </param> 
		public override void updateDevice (SOLNOTECBaseDevice device)
			{
         // The message names the device being replaced, because the new one is stored only after
         // logging. The cast throws InvalidCastException for any other device type. Device and
         // the helper of the mode the constructor chose follow the new device.
         onConsole?.Invoke (@"CPLLCSDKPairedShade::" + currentDevice().Name + " - Device is restoring from saved configuration...");

			setDevice((SOLNOTECTriStateDevice) device);
			Device = device;
			if (deviceCover () == null) { setDeviceShade (new CPLLCSDKDeviceTriState (Base,  currentDevice ())); }
			else { setDeviceCover (new CPLLCSDKDeviceShade (this, (SOLNOTECCoverDevice) device) { hasPosition = deviceCover ().hasPosition }); }

			}

		/// <summary>  
		///  Overrides Link method called when device is completed in osession.
		/// </summary>
      public override void Link() 
         {
         onConsole?.Invoke (String.Format(@"[{0}-{1}] Device Link! - {2} using Shade = {3}", 
                                                   @"CPLLCSDKPairedShade",
                                                   currentDevice().Name,

                                                   isTesting,
                                                   deviceCover() != null));

         // _name is refreshed from the current device on every Link.
         _name = currentDevice().Name;

         // Any exception from wiring or linking the active helper is caught and passed to
         // onException under this class's prefix, so Link does not throw past this block.
         try {
            /** If we are using Native Com .. Position */
            if (deviceCover() != null)
               {
               // Handlers are attached before the helper's Link is called, so the helper reports
               // through this extension's console and exception callbacks from the start.
               deviceCover().onConsole   = toConsole;
               deviceCover().onException = onException;

               deviceCover().Link();
               }
            else
               {
               deviceShade().onConsole   = toConsole;
               deviceShade().onException = onException;

               deviceShade().Link ();
               }
		      }

			catch (Exception ex)
				{
				onException (@"CPLLCSDKPairedShade::", ex);

				}
			}

      /// <summary>
      /// Called when program license has expired.
      /// </summary>
      public override void onLicenseExpired()
         {
         // In native mode the licence change goes only to the cover helper and the base handler is
         // skipped. In tri-state mode the base handler does the work.
         onConsole?.Invoke(@"CPLLCSDKPairedShade::" + currentDevice().Name + @" - Not Licensed...");

         /** If we are using Native Com .. Position */
         if (deviceCover() != null)
            {
            deviceCover().licenseStateChanged(false); 
            }
         else
            {
            base.onLicenseExpired();
            }
         }
      /// <summary>
      /// Called when program license has been granted.
      /// </summary>
      public override void onIsLicensed()
         {
         // Mirrors onLicenseExpired, passing true to the cover helper in native mode.
         onConsole?.Invoke(@"CPLLCSDKPairedShade::" + currentDevice().Name + @" - Licensed...");
         /** If we are using Native Com .. Position */
         if (deviceCover() != null)
            {
            deviceCover().licenseStateChanged(true);
            }
         else
            {
            base.onIsLicensed();
            }
         }


      /// <summary>
      /// Sets up the favourite actions and runs from ApplyConfigurationItems whenever eDict is
      /// empty. The as-cast yields null for a device that is not a cover, which is why the log
      /// reads both flags through ?.
      /// </summary>
      void onEstablish ()
         {
         var drape = currentDevice () as SOLNOTECCoverDevice;

         onConsole?.Invoke(String.Format(@"[{0}-{1}] Device Setup - has Favorite/Save = {2} / {3}", 
                                                   @"CPLLCSDKPairedShade",
                                                   currentDevice().Name,
                                                                drape?.hasFavorite,
                                                                drape?.hasSaveFavorite));


         // Both favourite actions are removed first, so each apply ends with only those the
         // current device supports; a non-cover device ends with none.
         SOLNOTECAction.Remove (this, SOLNOTECActions.GOTOFAVORITE);
         SOLNOTECAction.Remove (this, SOLNOTECActions.SAVETOFAVORITE);

         if (drape is null)
            {
            return;
            }

			if (drape.hasFavorite)
				{
				// The registered handlers only log the action id and ignore the values.
				SOLNOTECAction.Do (this, SOLNOTECActions.GOTOFAVORITE, @"Go to Favorite")
						.onExecuted = 
								((actionID, values) => 
										{
										onConsole?.Invoke(String.Format(@"[{0}-{1}] Action GOTO FAVORITE  - Id {2}",
                                                               @"CPLLCSDKPairedShade",
                                                               currentDevice().Name,
																		 actionID));
                           });
				}

			if (drape.hasSaveFavorite)
				{
				SOLNOTECAction.Do (this, SOLNOTECActions.SAVETOFAVORITE, @"Save to Favorite")
						.onExecuted = 
								((actionID, values) => 
										{
										onConsole?.Invoke(String.Format(@"[{0}-{1}] Action SET FAVORITE  - Id {2}",
                                                               @"CPLLCSDKPairedShade",
                                                               currentDevice().Name,
																		 actionID));
										});
				}
				

			}

      // overriding the ApplyConfigurationItems method to add the properties of our switch SDK.
      protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
      {
         // Logged for every step, including the SDKConfigData step that is dropped just below.
         onConsole?.Invoke(String.Format(@"[{0}-{1}] Configuration - {2} for Id {3}",
                                                   @"CPLLCSDKPairedShade",
                                                   currentDevice().Name,
                                                   action,
                                                   stepId));

         // The SDKConfigData step returns null at once, so neither the base handler nor any helper
         // setup runs for it.
         if (stepId == SOLNOTECActionProperties.SDKConfigData)
            {
            return null;
            }

         /** We need to call the base first */
         base.ApplyConfigurationItems(action, stepId, values);

        // eDict is read after the base call, and nothing more happens while it still holds
        // entries. Once it is empty, favourites are set up first in both modes.
        if (eDict.Count == 0) 
            { 
            onEstablish();
            }

         // Need to add the attributes if not using Native Devices
         if (eDict.Count == 0 && deviceCover() != null)
            {
            deviceCover().handleInitialization();

            base.RaiseDefinitionChangedEvent();

            if (currentDevice().hasPolling)
               {
               currentDevice().pollingUpdate();
               }

            return handleApplyConfigurationItemsReturn();
            }

         // In tri-state mode attributes are retrieved before actions and events are built,
         // initialisation comes before the definition-changed event and onEnd, and polling starts
         // last.
         if (eDict.Count == 0)
            {
            // establish the attributes
            deviceShade().RetrieveAttributes();

            // establish the actions
            deviceShade().establishActions();

            // establish the events
            deviceShade().establishEvents();

            deviceShade().handleInitialization();

            // Raise the necessary events at the end of the process
            base.RaiseDefinitionChangedEvent();
            onEnd();

            if (currentDevice().hasPolling)
               {
               currentDevice().pollingUpdate();
               }
      }

         // Reached when eDict is non-empty or after the tri-state setup; the result always comes
         // from the base helper.
         return handleApplyConfigurationItemsReturn();
      }


      /// <summary>
      /// Called Update() for entity.
      /// </summary>
      public override void Update()
         {
         // In native mode the cover helper is updated only while licensed, and the return skips
         // the tri-state update.
         if (deviceCover() != null)
            {
            onConsole?.Invoke(String.Format(@"[{0}-{1}] Update - {2} Cover Name = {3}",
                                                      @"CPLLCSDKPairedShade",
                                                      currentDevice ().Name,
                                                      isLicensed,
                                                      currentDevice().state,
                                                      currentDevice().isAvailable));

            if (isLicensed)
            deviceCover().Update();

            return;
            }

         deviceShade().update ();
         }

      /// <summary>
      /// Called when Device has Initialized.
      /// </summary>
      public override void onInitialize()
         {
         onConsole?.Invoke(@"CPLLCSDKPairedShade::" + currentDevice().Name + @" - Update Initialization UI...");

         // Native mode calls the cover helper's Update both here and in onUpdate. Only the
         // tri-state helper has separate initialise and interactive-update calls.
         if (deviceCover() != null)
         deviceCover().Update();
            else
         deviceShade().updateUIInitialize();
         }

      /// <summary>
      /// Called when Device Updates.
      /// </summary>
      public override void onUpdate()
         {
         onConsole?.Invoke(@"CPLLCSDKPairedShade::" + currentDevice().Name + @" - Update Interactive UI...");

         // Same routing as onInitialize. In tri-state mode the interactive updateUI is used
         // instead of updateUIInitialize.
         if (deviceCover() != null)
         deviceCover().Update();
            else
         deviceShade().updateUI();
         }

      #endregion


      #region disposeProgram

      /// <summary>
      /// Function that should performany cleanup required before driver unload.
      /// </summary>
      private void disposeProgram()
      {
         /** The Shade Device contains default logic that needs to be cleaned up. */
			deviceShade()?.Dispose();

         /** The Shade Device contains default logic that needs to be cleaned up. */
			deviceCover()?.Dispose();
      }

      #endregion

   }
}

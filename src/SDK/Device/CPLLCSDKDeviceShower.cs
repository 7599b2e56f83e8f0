/*
 * Presents a shower to the host: its on and off actions call the device, and each update writes
 * the temperature as the "Temperature" live value and publishes the mode's name, which is one of
 * the names eventNames offers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a shower: "on" and "off" actions (with Settings.hasActions), its mode published
    /// as the state, and "Temperature" in Settings.tempScale.
    /// </summary>
    public class CPLLCSDKDeviceShower : CPLLCSDKDeviceCore
    {
        private readonly SOLNOTECShowerDevice device;

        public CPLLCSDKDeviceShower(ICPLLCOwner owner, SOLNOTECShowerDevice device) : base(owner)
        {
            this.device = device;
        }

        public override void establishActions()
        {
            this.addOnOff(this.device.setOn, this.device.setOff);
        }

        public override void update()
        {
            bool fahrenheit = this.owner.Settings.tempScale == SOLNOTECTemperatureScaleUnits.Fahrenheit;
            // A reading of 20 in Celsius becomes 20 * 9 / 5 + 32 = 68 when Settings.tempScale is
            // Fahrenheit; any other scale shows the reading as it is.
            double degrees = fahrenheit ? this.device.temperature * 9 / 5 + 32 : this.device.temperature;
            // The invariant culture keeps the decimal point a "." whatever the locale, so 68 is
            // shown as "68.0 °F".
            this.owner.nd.setLive("Temperature", degrees.ToString("0.0", CultureInfo.InvariantCulture) + (fahrenheit ? " °F" : " °C"));
            this.publish(this.device.mode.ToString());
        }

        protected override IEnumerable<string> eventNames()
        {
            return Enum.GetNames(typeof(SOLNOTECShowerMode));
        }
    }
}

/*
 * Provides TestRelay and LibraryHost, which the cover, list and mode tests also use, and tests the
 * relay-based switch, zone and binary sensor extensions. LibraryHost builds a platform from empty
 * SDK arguments and pairs each extension after hooking its onEvent, so raised event names are
 * queued in order. It also applies one configuration step with at most one value. The tests check
 * the published State text, event names, display texts, the skipped step, and a schedule that
 * switches the relay only while enabled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;
using Xunit;
using static Tests.SupportTests;

namespace Tests
{
    /// <summary>A relay as a driver using the library supplies it.</summary>
    public class TestRelay : SOLNOTECRelayDevice
    {
        public TestRelay() { ID = "relay-1"; Name = "Relay"; }
        public override void setOpen() { isOn = true; state = SOLNOTECMoveState.opened; }
        public override void setClose() { isOn = false; state = SOLNOTECMoveState.closed; }
    }

    /// <summary>A platform of a driver using the library, as the host reaches it.</summary>
    public class LibraryHost : IDisposable
    {
        public readonly CPLLCSDKPlatform Platform = new CPLLCSDKPlatform(new DriverControllerCreationArgs(), new DriverImplementationResources(), new SOLNOTECBaseDevice(), "test", "1");
        public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();

        public T Pair<T>(T extension, SOLNOTECBaseDevice device) where T : IPlatformExtension
        {
            // Only the event name is queued; the id argument is dropped.
            extension.onEvent = (id, name) => Events.Enqueue(name);
            // Every extension paired here gets the Other category.
            Platform.establishPairedDevice(extension, device, DeviceUxCategory.Other);
            return extension;
        }

        /// <summary>
        /// Without a key the step is applied with an empty value set, which is how the skipped-step
        /// tests call it; the tests read a null result as a step accepted without errors.
        /// </summary>
        public static ConfigurationItemErrors Configure(IPlatformExtension e, string stepId, string key = null, object value = null)
        {
            var values = new Dictionary<string, DriverEntityValue?>();
            if (key != null) { values[key] = new DriverEntityValue(value); }
            return e.applyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Save, stepId, values);
        }

        public void Dispose() { Platform.Dispose(); }
    }

    public class RelayExtensionTests : IDisposable
    {
        private readonly LibraryHost host = new LibraryHost();
        private readonly TestRelay relay = new TestRelay();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void ASwitchTurnsItsRelayOnAndOffAndPublishesTheState()
        {
            // Restored from saved configuration: the relay arrives through updateDevice.
            var e = new CPLLCSDKPairedSwitch(host.Platform, new TestRelay());
            e.updateDevice(relay);
            host.Pair(e, relay);
            // Pairing alone publishes the initial Off state, before any update.
            Assert.Equal("Off", e.liveValues["State"]);
            Assert.True(e.execute("on"));
            Assert.True(relay.isOn);
            host.Platform.onUpdate(relay);
            Assert.Equal("On", e.liveValues["State"]);
            Assert.True(e.execute("off"));
            host.Platform.onUpdate(relay);
            Assert.Equal("Off", e.liveValues["State"]);
            // The On and Off events come from the two updates; pairing raised none.
            Assert.Equal(new[] { "On", "Off" }, host.Events);
            Assert.True(e.deviceEvent("On"));
            // deviceEvent accepts only names the switch publishes, so Stopped is refused.
            Assert.False(e.deviceEvent("Stopped"));
        }

        [Fact]
        public void AZonePublishesEngagedAndHasNoActions()
        {
            // A zone only reports its state and offers no actions.
            var e = host.Pair(new CPLLCSDKPairedZone(host.Platform, relay), relay);
            Assert.Empty(e.actionIds);
            Assert.Equal("Not Engaged", e.liveValues["State"]);
            relay.setOpen();
            // setOpen is called on the relay itself rather than through the extension, so Update
            // has to read the device.
            e.Update();
            Assert.Equal("Engaged", e.liveValues["State"]);
        }

        [Fact]
        public void ABinarySensorPublishesItsStateAndDisplayTexts()
        {
            var e = new CPLLCSDKPairedBinarySensor(host.Platform, relay);
            // The display is declared before pairing: its name is Line, and the third element,
            // first, is its initial text, as the next assert shows.
            e.addDisplay(new[] { "Line", null, "first" });
            host.Pair(e, relay);
            Assert.Equal("first", e.liveValues["Line"]);
            Assert.Equal("Off", e.liveValues["State"]);
            e.setDisplay("Line", "second");
            // Setting a display that was never declared is ignored and adds no key.
            e.setDisplay("Unknown", "third");
            Assert.Equal("second", e.liveValues["Line"]);
            Assert.False(e.liveValues.ContainsKey("Unknown"));
            // deviceEvent both accepts the state name and raises it as an event.
            Assert.True(e.deviceEvent("Off"));
            Assert.Equal(new[] { "Off" }, host.Events);
        }

        [Fact]
        public void TheSkippedStepAppliesNothing()
        {
            var s = new CPLLCSDKPairedSwitch(host.Platform, relay);
            var b = new CPLLCSDKPairedBinarySensor(host.Platform, relay);
            // The switch's SDK config data step and the binary sensor's begin step are both
            // skipped, leaving no errors, no actions and no live values.
            Assert.Null(LibraryHost.Configure(s, SOLNOTECActionProperties.SDKConfigData));
            Assert.Null(LibraryHost.Configure(b, CPLLCSDKPlatformExtension.cBeginStepId));
            Assert.Empty(s.actionIds);
            Assert.Empty(b.liveValues);
        }

        [Fact]
        public void AnEnabledScheduleSwitchesTheRelay()
        {
            var e = host.Pair(new CPLLCSDKPairedSwitch(host.Platform, relay), relay);
            var schedule = new SOLNOTECSchedule(relay);
            // The on event falls due 400 ms ahead, after the schedule has been enabled below.
            schedule.addEvent(DateTime.UtcNow.AddMilliseconds(400), true);
            e.setSchedule(schedule);
            // Enabling goes through the Schedule step's Enable Schedule item, not through the
            // schedule object.
            Assert.Null(LibraryHost.Configure(e, "Schedule", "Enable Schedule", true));
            Assert.True(WaitFor(() => relay.isOn));
            schedule.addEvent(DateTime.UtcNow.AddMilliseconds(300), false);
            // Disabling happens before the 300 ms off event falls due; 700 ms later the relay is
            // still on, so a disabled schedule fired nothing.
            LibraryHost.Configure(e, "Schedule", "Enable Schedule", false);
            System.Threading.Thread.Sleep(700);
            Assert.True(relay.isOn);
        }
    }
}

/*
 * Tests the list-style extensions: a single button, a button list that forwards presses to its
 * device, an interlocked list, and an event list that matches text against configured triggers.
 * TestButtons records every setPress call as the index, a colon and the comma-joined values, so a
 * test can see exactly what the extension passed down. Each shared item is a string array whose
 * first element is the label shown for it. As the press assert shows, elements from the fourth
 * onward are the values handed to the device.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace Tests
{
    /// <summary>A button list device as a driver using the library supplies it.</summary>
    public class TestButtons : SOLNOTECListButtonsDevice
    {
        public readonly ConcurrentQueue<string> Presses = new ConcurrentQueue<string>();
        public TestButtons() { ID = "buttons-1"; Name = "Buttons"; }
        public override void setPress(int index, string[] values) { Presses.Enqueue(index + ":" + string.Join(",", values)); }
    }

    public class ListTests : System.IDisposable
    {
        private readonly LibraryHost host = new LibraryHost();
        public void Dispose() { host.Dispose(); }

        private static readonly List<string[]> items = new List<string[]>
        {
            new[] { "Input 1", "HDMI 1", "hdmi", "IN1" },
            new[] { "Input 2", "HDMI 2", "hdmi", "IN2", "extra" },
        };

        [Fact]
        public void AButtonTriggeredByTheHostRaisesItsEvent()
        {
            var button = new SOLNOTECButtonDevice { ID = "button-1", Name = "Doorbell" };
            var e = host.Pair(new CPLLCSDKPairedButton(host.Platform, button), button);
            Assert.True(e.execute("trigger"));
            e.Trigger("installer");
            // Both the host's trigger action and the local Trigger call raise Triggered, giving
            // two events.
            Assert.Equal(new[] { "Triggered", "Triggered" }, host.Events);
            Assert.Equal("Triggered", e.liveValues["State"]);
        }

        [Fact]
        public void AButtonListHandsThePressedItemsValuesToTheDevice()
        {
            var device = new TestButtons();
            var e = host.Pair(new CPLLCSDKPairedButtonList(host.Platform, device), device);
            e.setItems(items);
            Assert.True(e.execute("press-1"));
            // Pressing item 1 passed only IN2 and extra: the first three elements stay with the
            // list.
            Assert.Equal(new[] { "1:IN2,extra" }, device.Presses);
            // A press reported from the device shows item 0's label but is not echoed back to
            // setPress, so one recorded press remains.
            e.pressedAtDevice(0);
            Assert.Equal("Input 1", e.liveValues["Button Pressed"]);
            Assert.Single(device.Presses);
        }

        [Fact]
        public void AnInterlockListKeepsOnlyTheLastPressedItemCurrent()
        {
            var device = new TestButtons();
            // Built with the Interlock UI name, so pressing item 1 after item 0 clears item 0's
            // selection.
            var e = host.Pair(new CPLLCSDKPairedButtonList(host.Platform, device, nameof(DeviceUi.Interlock), null, null, 10, false, null), device);
            e.setItems(items);
            e.press(0);
            e.press(1);
            // Each button's selection is published as the text True or False.
            Assert.Equal("False", e.liveValues["Button 0 Selected"]);
            Assert.Equal("True", e.liveValues["Button 1 Selected"]);
        }

        [Fact]
        public void AnEventListFiresTheEntriesWhoseTriggerAppears()
        {
            var device = new SOLNOTECBaseDevice { ID = "events-1", Name = "Events" };
            var e = new CPLLCSDKPairedEventList(host.Platform, device);
            host.Pair(e, device);
            var values = new Dictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?>
            {
                ["Event 1"] = new(CPLLCSDKPairedEventList.cExample),
                ["Event 2"] = new("Muted|MUTE\\x3dON"),
                ["Event 3"] = new("|PWR"),
                ["Event 4"] = new("Nothing|"),
            };
            e.applyConfiguration(Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction.Save, "Events", values);
            // Four entries give two events for this text. The repeated power phrase fires its
            // entry only once, and Event 2's upper-case trigger matches the lower-case text. The
            // entries with an empty name or an empty trigger do not fire.
            Assert.Equal(2, e.match("pwr on, pwr on; mute=on"));
            Assert.Equal(new[] { "Power Is On", "Muted" }, host.Events);
            // Null text matches nothing and raises no event.
            Assert.Equal(0, e.match(null));
            Assert.True(e.trigger(2));
            Assert.False(e.trigger(3));
            Assert.False(e.trigger(21));
            Assert.Null(e.getValues(0));
        }
    }
}

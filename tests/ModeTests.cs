/*
 * Tests the shower and snow-melt extensions with devices whose on and off commands only change
 * their mode. Each test builds the extension with one device, swaps in the tested device through
 * updateDevice as a restored extension would, and pairs it. It then checks that the published
 * State is the mode name and follows a command. The shower also shows its temperature in the
 * platform's scale. Both extensions create no actions when their SDK config data step is skipped.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace Tests
{
    public class TestShower : SOLNOTECShowerDevice
    {
        public TestShower() { ID = "shower-1"; Name = "Shower"; mode = SOLNOTECShowerMode.off; temperature = 38; }
        public override void setOn() { mode = SOLNOTECShowerMode.adjusting; }
        public override void setOff() { mode = SOLNOTECShowerMode.off; }
    }

    public class TestSnowMelt : SOLNOTECSnowMeltDevice
    {
        public TestSnowMelt() { ID = "melt-1"; Name = "Drive"; mode = SOLNOTECSnowMeltMode.idle; }
        public override void setOn() { mode = SOLNOTECSnowMeltMode.melting; }
        public override void setOff() { mode = SOLNOTECSnowMeltMode.off; }
    }

    public class ModeTests : System.IDisposable
    {
        private readonly LibraryHost host = new LibraryHost();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void AShowerPublishesItsModeAndTemperatureAndFollowsAChange()
        {
            // Set before the extension is built and paired, so the temperature is shown in
            // Fahrenheit: 38 times 9/5 plus 32 gives 100.4 °F.
            host.Platform.tempScale = SOLNOTECTemperatureScaleUnits.Fahrenheit;
            var shower = new TestShower();
            var e = new CPLLCSDKPairedShower(host.Platform, new TestShower());
            e.updateDevice(shower);
            host.Pair(e, shower);
            e.Update();
            Assert.Equal("off", e.liveValues["State"]);
            Assert.Equal("100.4 °F", e.liveValues["Temperature"]);
            Assert.True(e.execute("on"));
            // The command reached the device handed over through updateDevice, not the one passed
            // to the constructor.
            Assert.Equal(SOLNOTECShowerMode.adjusting, shower.mode);
            host.Platform.onUpdate(shower);
            Assert.Equal("adjusting", e.liveValues["State"]);
            // Only the change raised an event; pairing and the first Update did not.
            Assert.Equal(new[] { "adjusting" }, host.Events);
        }

        [Fact]
        public void ASnowMeltPublishesItsModeAndFollowsAChange()
        {
            var melt = new TestSnowMelt();
            // Restored from saved configuration: the device arrives through updateDevice.
            var e = new CPLLCSDKPairedSnowMelt(host.Platform, new TestSnowMelt());
            e.updateDevice(melt);
            host.Pair(e, melt);
            // Update reads the device directly here, with no platform onUpdate involved.
            e.Update();
            Assert.Equal("idle", e.liveValues["State"]);
            Assert.True(e.execute("on"));
            Assert.Equal(SOLNOTECSnowMeltMode.melting, melt.mode);
            e.Update();
            Assert.Equal("melting", e.liveValues["State"]);
        }

        [Fact]
        public void TheSkippedStepEstablishesNoActions()
        {
            var shower = new CPLLCSDKPairedShower(host.Platform, new TestShower());
            var melt = new CPLLCSDKPairedSnowMelt(host.Platform, new TestSnowMelt());
            // Skipping the step returns no errors for either extension and leaves both without
            // actions.
            Assert.Null(LibraryHost.Configure(shower, SOLNOTECActionProperties.SDKConfigData));
            Assert.Null(LibraryHost.Configure(melt, SOLNOTECActionProperties.SDKConfigData));
            Assert.Empty(shower.actionIds);
            Assert.Empty(melt.actionIds);
        }
    }
}

/*
 * Drives the cover, shade and entry extensions against a test cover whose open, close and stop
 * commands only set its state. Each test checks the published State text, the action ids and the
 * recorded events. Each test pairs an extension through a LibraryHost. It then either pushes a
 * change through the platform's onUpdate or calls the extension's own Update, and asserts what the
 * extension shows. The shade and entry tests also cover several further cases: a device swapped in
 * through updateDevice, the skipped configuration step, the unlicensed case and the UX category
 * chosen per cover category.
 */
using System.Linq;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace Tests
{
    /// <summary>A cover as a driver using the library supplies it.</summary>
    public class TestCover : SOLNOTECCoverDevice
    {
        /// <summary>
        /// The cover starts closed, so the first update publishes the closed feedback text; the
        /// stop flag is stored in hasStop and decides whether a stop action is offered.
        /// </summary>
        public TestCover(SOLNOTECCoverCat category, bool stop) { ID = "cover-1"; Name = "Cover"; Category = category; hasStop = stop; state = SOLNOTECMoveState.closed; }
        public override void setOpen() { state = SOLNOTECMoveState.opened; }
        public override void setClose() { state = SOLNOTECMoveState.closed; }
        public override void setStop() { state = SOLNOTECMoveState.stopped; }
    }

    public class CoverTests : System.IDisposable
    {
        private readonly LibraryHost host = new LibraryHost();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void ACoverOpensClosesAndStopsAndACurtainGetsCurtainSettings()
        {
            var cover = new TestCover(SOLNOTECCoverCat.curtain, true);
            var e = host.Pair(new CPLLCSDKPairedCover(host.Platform, cover), cover);
            Assert.Equal("Curtain", e.Settings.coverType);
            host.Platform.onUpdate(cover);
            Assert.Equal("Action Closed Feedback", e.liveValues["State"]);
            Assert.True(e.execute("open"));
            host.Platform.onUpdate(cover);
            Assert.Equal("Action Opened Feedback", e.liveValues["State"]);
            Assert.True(e.execute("stop"));
            host.Platform.onUpdate(cover);
            // Stopped has no feedback label here and is published as the raw state name.
            Assert.Equal("stopped", e.liveValues["State"]);
            Assert.True(e.execute("close"));
            Assert.Equal(SOLNOTECMoveState.closed, cover.state);
            host.Platform.onUpdate(cover);
            // Only the open and close changes raised events: the first update still saw closed,
            // and the stop raised none.
            Assert.Equal(new[] { "Action Opened Feedback", "Action Closed Feedback" }, host.Events);
        }

        [Fact]
        public void ATriStateShadeHasNoStopWithoutHasStopAndSkipsTheBeginStep()
        {
            var cover = new TestCover(SOLNOTECCoverCat.shade, false);
            var skipped = new CPLLCSDKPairedShade(host.Platform, cover);
            // The SDK config data step is skipped: it returns no errors and creates no actions.
            Assert.Null(LibraryHost.Configure(skipped, SOLNOTECActionProperties.SDKConfigData));
            Assert.Empty(skipped.actionIds);
            // Built with a throwaway cover and handed the real one through updateDevice, so the
            // command below has to reach cover rather than the throwaway.
            var e = new CPLLCSDKPairedShade(host.Platform, new TestCover(SOLNOTECCoverCat.shade, false));
            e.updateDevice(cover);
            host.Pair(e, cover);
            // Without hasStop the tri-state shade offers only open and close; the ids are sorted
            // because their order is not part of the check.
            Assert.Equal(new[] { "close", "open" }, e.actionIds.OrderBy(a => a));
            Assert.True(e.execute("open"));
            Assert.Equal(SOLNOTECMoveState.opened, cover.state);
            e.Update();
            // The shade labels the opened state Open, unlike the cover's feedback text.
            Assert.Equal("Open", e.liveValues["State"]);
        }

        [Fact]
        public void ANativeShadeGetsFavouritesAndIsWithheldWhileUnlicensed()
        {
            var cover = new TestCover(SOLNOTECCoverCat.shade, true) { hasFavorite = true, hasSaveFavorite = true };
            var e = host.Pair(new CPLLCSDKPairedShade(host.Platform, cover, native: true, position: true), cover);
            // A native shade with both favourite flags set exposes just the two favourite actions.
            Assert.Equal(new[] { SOLNOTECActions.GOTOFAVORITE, SOLNOTECActions.SAVETOFAVORITE }, e.actionIds.OrderBy(a => a));
            Assert.True(e.execute(SOLNOTECActions.GOTOFAVORITE));
            // The command is accepted while unlicensed, but Update publishes no State at all in
            // that case.
            Assert.False(e.isLicensed);
            e.Update();
            Assert.False(e.liveValues.ContainsKey("State"));
        }

        [Fact]
        public void AnEntryOpensAndClosesItsGarageDoor()
        {
            var door = new TestCover(SOLNOTECCoverCat.garagedoor, false);
            var e = host.Pair(new CPLLCSDKPairedEntry(host.Platform, door), door);
            Assert.Equal(DeviceUxCategory.DoorLock, e.UxCategory);
            // The garage door category maps to DoorLock, while a shade placed in an entry gets
            // DoorLockPrivacy.
            Assert.Equal(DeviceUxCategory.DoorLockPrivacy, new CPLLCSDKPairedEntry(host.Platform, new TestCover(SOLNOTECCoverCat.shade, false)).UxCategory);
            Assert.True(e.execute("open"));
            e.Update();
            Assert.Equal("opened", e.liveValues["State"]);
            Assert.True(e.execute("close"));
            e.Update();
            Assert.Equal("closed", e.liveValues["State"]);
            Assert.Equal(new[] { "opened", "closed" }, host.Events);
        }
    }
}

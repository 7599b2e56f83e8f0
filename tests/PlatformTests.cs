/*
 * Runs the platform end to end against PduServer strips. The host applies the Gateway
 * configuration step, and the platform then links to the listed address, pairs an extension for
 * the strip and keeps its live values current. Host holds one four-outlet strip and a
 * TestPlatform. Its Configure sends the address list, credentials, a 30-second polling interval
 * and the native flag; Paired waits for the single paired extension; and Shows waits for a live
 * value to reach a given text. Because pairing, polling and commands complete in the background,
 * most asserts wait for a condition rather than check it at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApcPdu;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.License;
using SOLNOTEC.SDK.APC.Platform;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;
using Xunit;
using static Tests.SupportTests;

namespace Tests
{
    /// <summary>The host's part: creates the platform, applies configuration, reads paired devices.</summary>
    public class Host : IDisposable
    {
        public readonly PduServer Pdu = new PduServer(4);
        public readonly TestPlatform Platform = new TestPlatform();

        public Host() { Pdu.SetLabel(2, "Router"); Pdu.Start(0); }

        public void Dispose() { Platform.Dispose(); Pdu.Dispose(); }

        public ConfigurationItemErrors Configure(string ips, string password = "apc", bool native = false)
        {
            var values = new Dictionary<string, DriverEntityValue?>
            {
                ["IpIdList"] = new DriverEntityValue(ips),
                ["Username"] = new DriverEntityValue("apc"),
                ["Password"] = new DriverEntityValue(password),
                ["PollingSeconds"] = new DriverEntityValue(30),
                ["NativePower"] = new DriverEntityValue(native),
            };
            // The controller is cast so the values can be applied through the data-driven Save
            // action for the Gateway step, as the host does.
            return ((DelegateDataDrivenConfigurationController)Platform.ConfigurationController)
                .ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Save, "Gateway", values);
        }

        public IPlatformExtension Paired(bool native = false)
        {
            // Pairing completes in the background after the step is accepted, so the count is
            // awaited for up to 30 s.
            Assert.Null(Configure("127.0.0.1:" + Pdu.Port, native: native));
            Assert.True(WaitFor(() => Platform.pairedExtensions.Count == 1, 30000));
            return Platform.pairedExtensions[0];
        }

        public static bool Shows(IPlatformExtension e, string key, string text, int ms = 5000)
        {
            // A missing key counts as not yet shown, so this also waits for the key to appear.
            return WaitFor(() => e.liveValues.TryGetValue(key, out var v) && v == text, ms);
        }
    }

    /// <summary>Records what the platform reports to the host's log.</summary>
    public class TestPlatform : Platform
    {
        public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
        public TestPlatform() : base(new DriverControllerCreationArgs(), new DriverImplementationResources()) { }
        /// <summary>
        /// Messages are queued before the base handling runs, so a test can assert that nothing
        /// reached the log.
        /// </summary>
        public override void onError(string message) { Errors.Enqueue(message); base.onError(message); }
        /// <summary>
        /// Exposes the protected restore, handing it the old extension together with its device.
        /// </summary>
        public IPlatformExtension Restore(IPlatformExtension old) { return restore(old, old.Device); }
    }

    public class PairingTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void ConfigureAndPairARelayListThenSwitchAnOutlet()
        {
            var e = host.Paired();
            Assert.IsType<CPLLCSDKPairedListRelays>(e);
            // Without native power the strip pairs as a relay list in the power controller
            // category, named and modelled after the strip.
            Assert.Equal(DeviceUxCategory.PowerController, host.Platform.categoryOf(e));
            Assert.Equal("AP7900", e.Device.Model);
            Assert.Equal("PDU-1", e.Device.Name);
            Assert.True(Host.Shows(e, "Outlet 2 Name", "Router"));
            Assert.True(Host.Shows(e, "Outlet 4", "Off"));
            Assert.True(e.execute("on-1"));
            Assert.True(WaitFor(() => host.Pdu.IsOn(1)));
            Assert.True(Host.Shows(e, "Outlet 1", "On"));
            Assert.True(e.execute("off-1"));
            Assert.True(WaitFor(() => !host.Pdu.IsOn(1)));
            Assert.True(Host.Shows(e, "Outlet 1", "Off"));
            // Outlet 9 is beyond the four outlets, so the action is refused.
            Assert.False(e.execute("on-9"));
        }

        [Fact]
        public void AWrongPasswordMarksTheSignInItemsAndPairsNothing()
        {
            var errors = host.Configure("127.0.0.1:" + host.Pdu.Port, "wrong");
            // A rejected sign-in marks both credential items with the same message and pairs
            // nothing.
            Assert.Equal(new[] { "Password", "Username" }, errors.Errors.Keys.OrderBy(k => k));
            Assert.All(errors.Errors.Values, m => Assert.Equal("Unable to sign in to APC device", m));
            // A list of only separators and spaces is accepted without errors; the pause gives any
            // pairing time to appear before checking that none did.
            Assert.Null(host.Configure(" ,; "));
            System.Threading.Thread.Sleep(1000);
            Assert.Empty(host.Platform.pairedExtensions);
        }

        [Fact]
        public void RestoreHandsUpdatesToTheFreshExtension()
        {
            var old = host.Paired();
            var fresh = host.Platform.Restore(old);
            // Restore builds a new extension, which replaces the old one as the only paired
            // extension.
            Assert.NotSame(old, fresh);
            Assert.Same(fresh, Assert.Single(host.Platform.pairedExtensions));
            Assert.True(Host.Shows(fresh, "Outlet 2 Name", "Router"));
            Assert.True(fresh.execute("on-3"));
            // Commands and updates now go through the fresh extension.
            Assert.True(Host.Shows(fresh, "Outlet 3", "On"));
        }
    }

    public class NativePowerTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void PowerBanksSwitchToggleAndCycle()
        {
            var e = host.Paired(native: true);
            // Native power pairs a model extension whose outlets appear as Bank n.
            Assert.IsType<CPLLCSDKPairedModel>(e);
            Assert.True(Host.Shows(e, "Bank 2 Name", "Router"));
            Assert.True(e.execute("on-1"));
            Assert.True(WaitFor(() => host.Pdu.IsOn(1)));
            Assert.True(e.execute("off-1"));
            Assert.True(WaitFor(() => !host.Pdu.IsOn(1)));
            Assert.True(e.execute("toggle-2"));
            Assert.True(WaitFor(() => host.Pdu.IsOn(2)));
            Assert.True(Host.Shows(e, "Bank 2", "On"));
            host.Pdu.SetOutlet(3, true);
            // Outlet 3 was switched on at the strip, so both banks are on when cycled and both go
            // off first.
            Assert.True(e.execute("cycle-2"));
            Assert.True(e.execute("cycle-3"));
            Assert.True(WaitFor(() => !host.Pdu.IsOn(2) && !host.Pdu.IsOn(3)));
            // Turning bank 3 off mid-cycle keeps it off: bank 2 comes back on within 8 s, while
            // bank 3 is still off a second later.
            Assert.True(e.execute("off-3"));
            Assert.True(WaitFor(() => host.Pdu.IsOn(2), 8000));
            System.Threading.Thread.Sleep(1000);
            Assert.False(host.Pdu.IsOn(3));
        }
    }

    public class PollingTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void AChangeAtTheStripShowsAfterTheFollowUpPoll()
        {
            var e = host.Paired();
            Assert.True(e.execute("on-1"));
            Assert.True(WaitFor(() => host.Pdu.IsOn(1)));
            host.Pdu.SetOutlet(4, true);
            // Outlet 4 shows On within 20 s although polling is set to 30 s, so the poll that
            // follows the command picks up the change.
            Assert.True(Host.Shows(e, "Outlet 4", "On", 20000));
        }
    }

    public class OfflineTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() { host.Dispose(); }

        [Fact]
        public void AStripThatStopsAnsweringMarksItsOutletsUnavailable()
        {
            var e = host.Paired();
            Assert.True(e.execute("on-1"));
            Assert.True(WaitFor(() => host.Pdu.IsOn(1)));
            host.Pdu.Dispose();
            Assert.True(Host.Shows(e, "Outlet 1", "Unavailable", 20000));
            // The loss shows as Online False and Unavailable outlets, with nothing sent to the
            // error log.
            Assert.Equal("False", e.liveValues["Online"]);
            Assert.Empty(host.Platform.Errors);
        }

        [Fact]
        public void ARemovedAddressIsDisposedAndAChangedPortRelinks()
        {
            var e = host.Paired();
            using var other = new PduServer(4);
            other.SetOutlet(4, true);
            other.Start(0);
            Assert.Null(host.Configure("127.0.0.1:" + other.Port));
            // The same extension moves to the new strip; the command is retried until the new
            // strip's outlet 2 is on.
            Assert.True(WaitFor(() => e.execute("on-2") && other.IsOn(2), 10000));
            Assert.True(Host.Shows(e, "Outlet 4", "On"));
            // An empty list removes the address, so the outlets read Unavailable.
            Assert.Null(host.Configure(string.Empty));
            Assert.True(Host.Shows(e, "Outlet 1", "Unavailable"));
            // A command is still accepted after the address is removed, but it does not reach the
            // strip.
            Assert.True(e.execute("on-3"));
            System.Threading.Thread.Sleep(1000);
            Assert.False(other.IsOn(3));
        }
    }

    /// <summary>
    /// The files collection keeps xUnit from running this test in parallel with others in that
    /// collection, because the test changes a static directory.
    /// </summary>
    [Collection("files")]
    public class DebugTests
    {
        [Fact]
        public void TheDebugFlagFileTurnsConsoleOutputOn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "debug-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string saved = SOLNOTECDebugFiles.debugDir;
            SOLNOTECDebugFiles.debugDir = dir;
            using var platform = new TestPlatform();
            // The directory is put back right after construction; the platform keeps watching the
            // one it was built with, as the file steps below show.
            SOLNOTECDebugFiles.debugDir = saved;
            Assert.Null(platform.onConsole);
            // Creating an empty file with this name turns console output on, and deleting it turns
            // output off again.
            File.WriteAllText(Path.Combine(dir, "SOLNOTEC.SDK.APC"), string.Empty);
            Assert.True(WaitFor(() => platform.onConsole != null));
            File.Delete(Path.Combine(dir, "SOLNOTEC.SDK.APC"));
            Assert.True(WaitFor(() => platform.onConsole == null));
            Directory.Delete(dir, true);
        }
    }
}

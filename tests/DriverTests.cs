/*
 * Exercises CPLLCAPC directly against a PduServer with four outlets listening on a local port. The
 * constructor starts the server and routes the driver's error, invalid-address, invalid-login and
 * update callbacks into queues that the tests inspect. Each test links to the server and then
 * checks values read back, commands, polling through Refresh, and how failures are reported and
 * recovered.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ApcPdu;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;
using static Tests.SupportTests;

namespace Tests
{
    public class DriverTests : IDisposable
    {
        private readonly PduServer pdu = new PduServer(4);
        private readonly CPLLCAPC apc = new CPLLCAPC();
        private readonly ConcurrentQueue<string> reports = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<SOLNOTECBaseDevice> updates = new ConcurrentQueue<SOLNOTECBaseDevice>();

        public DriverTests()
        {
            pdu.SetLabel(2, "Router");
            // Start(0) lets the server pick a free port, read back through Port and passed to
            // every Link.
            pdu.Start(0);
            apc.onError = reports.Enqueue;
            apc.onInvalidIP = () => reports.Enqueue("invalid ip");
            apc.onInvalidLogin = () => reports.Enqueue("invalid login");
            apc.onUpdate = updates.Enqueue;
        }

        public void Dispose() { apc.Dispose(); pdu.Dispose(); }

        [Fact]
        public void PublicCallsReachTheStrip()
        {
            Assert.True(apc.Link("127.0.0.1", "apc", "apc", pdu.Port));
            Assert.Equal("AP7900", apc.Model);
            Assert.Equal("AOS v3.9.2, UI v3.9.2", apc.FirmwareVersion);
            Assert.Equal("PDU-1", apc.Name);
            Assert.Equal(4, apc.OutletCount);
            Assert.Equal("Router", apc.Outlets[2].Name);
            // Command returns the strip's raw reply text, prompt included.
            Assert.Equal("OK E000\napc>", apc.Command("olon 4"));
            pdu.SetOutlet(3, true);
            apc.Refresh();
            Assert.True(apc.Outlets[4].isOn && apc.Outlets[3].isOn);
            // checkLogin has three outcomes: true for good credentials, false for a rejected
            // password, and null for a blank address.
            Assert.Equal(true, apc.checkLogin("127.0.0.1", "apc", "apc", pdu.Port));
            Assert.Equal(false, apc.checkLogin("127.0.0.1", "apc", "wrong", pdu.Port));
            Assert.Null(apc.checkLogin(" ", "apc", "apc", pdu.Port));
            // After Dispose the outlets read unavailable and the driver reports itself unlinked.
            apc.Dispose();
            Assert.False(apc.Outlets[1].isAvailable);
            Assert.False(apc.isLinked);
        }

        [Fact]
        public void ACommandedStateHoldsAgainstAStalePollAndErrorRepliesAreReported()
        {
            Assert.True(apc.Link("127.0.0.1", "apc", "apc", pdu.Port));
            apc.Outlets[1].setOpen();
            Assert.True(pdu.IsOn(1));
            // The outlet is switched off at the strip behind the driver's back, yet the refresh
            // keeps the commanded on state.
            pdu.SetOutlet(1, false);
            apc.Refresh();
            Assert.True(apc.Outlets[1].isOn);
            apc.setOutlet(9, true);
            // Outlet 9 does not exist on a four-outlet strip, so the strip's error text comes back
            // as exactly one report.
            Assert.Contains("E102 Invalid outlet number", Assert.Single(reports));
        }

        [Fact]
        public void EachDistinctFailureIsReportedOnce()
        {
            pdu.Dispose();
            Assert.False(apc.Link("127.0.0.1", "apc", "apc", pdu.Port));
            apc.Refresh();
            // Refresh after the failed link adds no second invalid ip report.
            Assert.Equal(new[] { "invalid ip" }, reports);
            using var other = new PduServer(1);
            other.Start(0);
            Assert.False(apc.Link("127.0.0.1", "apc", "wrong", other.Port));
            apc.Refresh();
            // A different failure, a wrong password, is reported once, giving two reports in all.
            Assert.Equal(new[] { "invalid ip", "invalid login" }, reports);
        }

        [Fact]
        public void AnUnreachableStripMarksItsOutletsUnavailableOnceAndRecovers()
        {
            Assert.True(apc.Link("127.0.0.1", "apc", "apc", pdu.Port));
            int port = pdu.Port;
            pdu.Dispose();
            apc.Refresh();
            apc.Refresh();
            // Two refreshes after the strip goes away give four updates, one per outlet, so the
            // second refresh repeats nothing.
            Assert.Equal(4, updates.Count);
            Assert.All(apc.Outlets.Values, o => Assert.False(o.isAvailable));
            Assert.False(apc.isOnline);
            using var again = new PduServer(4);
            // Restarting on the saved port lets the same driver recover without a new Link call.
            again.Start(port);
            apc.Refresh();
            Assert.All(apc.Outlets.Values, o => Assert.True(o.isAvailable));
            // Losing and regaining the strip reports no errors.
            Assert.Empty(reports);
        }
    }
}

/*
 * Unit tests for the support helpers: the scheduler, SHA-1 and HMAC, the protobuf reader and
 * writer, string parsing, the worker queue, the timer, polling, and the settings file reader.
 * Timing tests wait for results with WaitFor instead of a fixed sleep, and use short sleeps only
 * to show that something did not happen. FileTests points the shared static FILE_DIRECTORY at a
 * private temp folder for each test and restores it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SOLNOTEC.Support;
using Xunit;

namespace Tests
{
    public class SupportTests
    {
        /// <summary>
        /// Many tests block on SSH round trips at once; enough pool threads keep them from
        /// waiting on each other.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void MorePoolThreads() { ThreadPool.SetMinThreads(32, 32); }

        /// <summary>
        /// Checks the condition every 20 ms until it holds or ms elapses. It returns false on
        /// timeout, so the caller's Assert.True fails instead of hanging.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition()) { if (DateTime.UtcNow > until) { return false; } Thread.Sleep(20); }
            return true;
        }

        [Fact]
        public void SchedulerFiresInTimeOrderWithSecondsZeroed()
        {
            var fired = new ConcurrentQueue<string>();
            var triggered = new ConcurrentQueue<DateTime>();
            using var s = new SOLNOTECScheduler { onEventFired = e => fired.Enqueue(e.name), onEventTriggered = triggered.Enqueue };
            var now = DateTime.UtcNow;
            s.scheduleEvent("later", now.AddMilliseconds(1200));
            s.scheduleEvent("sooner", now.AddMilliseconds(600));
            // An event already in the past never fires, so only two names arrive.
            s.scheduleEvent("past", now.AddSeconds(-5));
            s.scheduleStart();
            Assert.True(WaitFor(() => fired.Count == 2));
            // Firing follows due time, not insertion order, since sooner was scheduled after
            // later.
            Assert.Equal(new[] { "sooner", "later" }, fired);
            // Trigger times passed to onEventTriggered have their seconds set to zero.
            Assert.All(triggered, t => Assert.Equal(0, t.Second));
        }

        [Fact]
        public void SchedulerClearAndResetDropPendingEvents()
        {
            var fired = new ConcurrentQueue<string>();
            using var s = new SOLNOTECScheduler { onEventFired = e => fired.Enqueue(e.name) };
            s.scheduleStart();
            s.scheduleEvent("reset away", DateTime.UtcNow.AddMilliseconds(300));
            // Reset drops the pending event but leaves the scheduler running, so an event added
            // afterwards still fires.
            s.scheduleReset();
            s.scheduleEvent("after reset", DateTime.UtcNow.AddMilliseconds(300));
            Assert.True(WaitFor(() => fired.Count == 1));
            // After Clear, a newly scheduled event does not fire within the next 900 ms.
            s.scheduleClear();
            s.scheduleEvent("queued only", DateTime.UtcNow.AddMilliseconds(300));
            Thread.Sleep(900);
            Assert.Equal(new[] { "after reset" }, fired);
        }

        [Fact]
        public void Sha1MatchesThePlatform()
        {
            // The 1000 bytes span several 64-byte SHA-1 blocks. The 100-byte key is longer than
            // one block, which HMAC hashes first, while the 3-byte zero key is padded instead.
            var data = Encoding.UTF8.GetBytes(new string('a', 1000));
            var key = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            Assert.Equal(SHA1.HashData(data), CPLLCSHA1.compute(data));
            // The hex form must be lowercase to match.
            Assert.Equal(Convert.ToHexString(SHA1.HashData(Array.Empty<byte>())).ToLowerInvariant(), CPLLCSHA1.computeHex(string.Empty));
            Assert.Equal(HMACSHA1.HashData(key, data), CPLLCSHA1.hmac(key, data));
            Assert.Equal(HMACSHA1.HashData(new byte[3], data), CPLLCSHA1.hmac(new byte[3], data));
        }

        [Fact]
        public void ProtoRoundTripsRepeatedAndPackedFields()
        {
            var packed = new MemoryStream();
            // 3 encodes as one varint byte and 300 as two, together forming a packed payload for
            // field 5.
            foreach (ulong v in new ulong[] { 3, 300 }) { SOLNOTECProto.writeVarint(packed, v); }
            var bytes = new SOLNOTECProtoWriter()
                .integer(1, 150).text(2, "a").text(2, "b").single(3, 1.5f)
                .message(4, new SOLNOTECProtoWriter().flag(1, true)).bytes(5, packed.ToArray()).toArray();
            var p = new SOLNOTECProto(bytes);
            Assert.Equal(150, p.integer(1));
            Assert.Equal(2, p.count(2));
            // Field 2 appears twice: count sees both, while text returns the last one, b.
            Assert.Equal("b", p.text(2));
            Assert.Equal(1.5f, p.single(3));
            Assert.True(p.message(4).flag(1));
            Assert.Equal(new ulong[] { 3, 300 }, p.numbers(5));
            // ToString lists fields in wire order, so the first value of field 2, a, appears.
            Assert.StartsWith("message{1=150 2=\"a\"", p.ToString());
        }

        [Fact]
        public void ProtoRejectsMalformedInput()
        {
            // 0x0A is field 1, length-delimited, declaring 5 bytes, but only one byte follows.
            Assert.Throws<InvalidDataException>(() => new SOLNOTECProto(new byte[] { 0x0A, 0x05, 0x01 }));
            // 0x0B is field 1 with wire type 3, a group start, which is rejected.
            Assert.Throws<InvalidDataException>(() => new SOLNOTECProto(new byte[] { 0x0B }));
            // Tag 0 carries field number 0, and tryParse reports it by returning null instead of
            // throwing.
            Assert.Null(SOLNOTECProto.tryParse(new byte[] { 0x00 }));
        }

        [Fact]
        public void StringParsing()
        {
            // \x41 becomes A, while \n stays a literal backslash followed by n.
            Assert.Equal("AA\\n", SOLNOTECString.toString("A\\x41\\n"));
            // An escape with fewer than two hex digits makes the whole result null.
            Assert.Null(SOLNOTECString.toString("\\x4"));
            Assert.Equal(new TimeSpan(7, 30, 0), SOLNOTECString.toTimeSpan("07:30"));
            Assert.Null(SOLNOTECString.toTimeSpan("late"));
            // ?1 still yields 1, x is skipped, and the reversed 5-3 adds nothing beyond 3-5. The
            // result is ascending with no duplicates.
            Assert.Equal(new[] { 1, 3, 4, 5 }, SOLNOTECString.toEvents("?1,3-5,x,5-3"));
            // The extra arguments bound the result to 2 through 7: 8 is cut off, 1 is dropped, and
            // the repeated 6 appears once.
            Assert.Equal(new[] { 5, 6, 7 }, SOLNOTECString.toEvents("5-8,6,1", 2, 7));
        }

        [Fact]
        public void QueueDrainsInOrderAndSurvivesAFailingItem()
        {
            var seen = new ConcurrentQueue<int>();
            var errors = 0;
            using var q = new PCQueue<int>("test", max: 10)
            {
                onDequeued = i => { if (i == 2) { throw new InvalidOperationException(); } seen.Enqueue(i); },
                onException = (m, e) => Interlocked.Increment(ref errors),
            };
            for (int i = 1; i <= 4; ++i) { q.Enqueue(i); }
            Assert.True(WaitFor(() => seen.Count == 3));
            Assert.Equal(new[] { 1, 3, 4 }, seen);
            Assert.Equal(1, errors);
            q.Stop();
            // After Stop, TryEnqueue refuses new items.
            Assert.False(q.TryEnqueue(5));
        }

        [Fact]
        public void TimerCarriesTheAmbientValueAndStopsOnDispose()
        {
            // The ambient value is captured when the timer is created, so clearing it afterwards
            // does not reach the callback.
            SOLNOTECPolling.ambient = "mine";
            object seen = null;
            int ticks = 0;
            var t = new SOLNOTECTimer(() => { seen = SOLNOTECPolling.ambient; Interlocked.Increment(ref ticks); }, 50, true, true);
            SOLNOTECPolling.ambient = null;
            Assert.True(WaitFor(() => ticks >= 2));
            t.Dispose();
            Assert.Equal("mine", seen);
            int after = ticks;
            Thread.Sleep(200);
            // A tick already running at Dispose may still land, hence the range of one.
            Assert.InRange(ticks, after, after + 1);
        }

        [Fact]
        public void PollingBacksOffAndPollsNow()
        {
            int polls = 0;
            using var p = new SOLNOTECPolling { onTimedout = () => Interlocked.Increment(ref polls), backoffMaximum = 4 };
            p.Start(1);
            // Two failures back off the interval, so no poll arrives within 1.4 s despite
            // Start(1).
            p.Failed();
            p.Failed();
            Thread.Sleep(1400);
            Assert.Equal(0, polls);
            // PollNow polls at once despite the backoff, and Succeeded then brings the next poll
            // within 3 s.
            p.PollNow();
            Assert.True(WaitFor(() => polls == 1, 2000));
            p.Succeeded();
            Assert.True(WaitFor(() => polls == 2, 3000));
        }
    }

    /// <summary>
    /// FILE_DIRECTORY is static, and the xUnit collection keeps these tests from running in
    /// parallel with each other.
    /// </summary>
    [Collection("files")]
    public class FileTests : IDisposable
    {
        /// <summary>
        /// Ends with a separator because file paths are built by plain concatenation.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly string saved = SOLNOTECPolling.FILE_DIRECTORY;
        private readonly string name = typeof(FileTests).Assembly.GetName().Name;

        public FileTests()
        {
            Directory.CreateDirectory(dir);
            SOLNOTECPolling.FILE_DIRECTORY = dir;
        }

        public void Dispose()
        {
            SOLNOTECPolling.FILE_DIRECTORY = saved;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FillInsReadsTheSettingsFile()
        {
            // Keys match ignoring case and surrounding spaces, the later duplicate wins, and a
            // null value falls back to the default.
            File.WriteAllText(dir + name + ".paired.json", "[{\"key\":\" Username \",\"value\":\" apc \"},{\"key\":\"username\",\"value\":\"admin\"},{\"key\":\"empty\",\"value\":null}]");
            var f = new FillIns(typeof(FileTests).Assembly, "paired");
            Assert.Equal("admin", f.getParameter("USERNAME"));
            Assert.Equal("x", f.getParameter("empty", "x"));
            Assert.Equal("x", f.getParameter(null, "x"));
        }

        [Fact]
        public void FillInsIgnoresMissingAndMalformedFiles()
        {
            // With no file present the default is returned. A truncated JSON file is handled the
            // same way, without throwing.
            Assert.Equal("d", new FillIns(typeof(FileTests).Assembly).getParameter("Username", "d"));
            File.WriteAllText(dir + name + ".json", "[{\"key\":\"Username\",\"value\":\"apc\"},");
            Assert.Equal("d", new FillIns(typeof(FileTests).Assembly).getParameter("Username", "d"));
        }
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System;

namespace SOLNOTEC.Support {
    /// <summary>
    /// One schedule entry: a named event with a trigger time.
    /// </summary>
    public class SOLNOTECScheduleEvent {
        public string name;
        public DateTime datetime;
    }

    /// <summary>
    /// A small general-purpose UTC event scheduler: scheduleEvent() enqueues named events with
    /// trigger times; scheduleStart() arms a one-shot timer for the next due event and re-arms after
    /// each firing; scheduleClear()/scheduleReset() discard the queue. Wall clock jumps are detected
    /// against a monotonic stopwatch. Timer callbacks arriving after Dispose or after the queue
    /// changed are ignored.
    /// </summary>
    public class SOLNOTECScheduler : IDisposable {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        // Fired once per event as it comes due, with the event's datetime with the seconds zeroed.
        public Action<DateTime> onEventTriggered;
        // Fired AFTER onEventTriggered, with the complete event.
        public Action<SOLNOTECScheduleEvent> onEventFired;
        // Fired when a due event is discarded rather than fired: it was still ahead by the
        // monotonic clock but the wall clock jumped more than clockChange past it.
        public Action<SOLNOTECScheduleEvent> onEventMissed;
        // Fired with the clock change delta whenever one is detected.
        public Action<TimeSpan> onClockChanged;

        // Re-arm cap: a due timer wakes at most this far ahead, recomputing the true remaining time on
        // wake, so the wait is re-anchored on each wake rather than trusted as-is.
        private static readonly TimeSpan waitCap = TimeSpan.FromSeconds(30);
        // A wall-clock vs anchored-monotonic step larger than this is a real clock change.
        private static readonly TimeSpan clockChange = TimeSpan.FromMinutes(2);

        // Guards queue, clock anchors and generation.
        private readonly object syncRoot = new object();
        // Sorted ascending by datetime - inserted in order at schedule time.
        private readonly List<SOLNOTECScheduleEvent> pending = new List<SOLNOTECScheduleEvent>();
        // Events still to fire in this run, sorted ascending - popped from the head.
        private readonly List<SOLNOTECScheduleEvent> upcoming = new List<SOLNOTECScheduleEvent>();
        // Monotonic stopwatch anchoring the observed clock.
        private readonly Stopwatch uptime = Stopwatch.StartNew();
        private Timer timer;
        private bool running;
        private bool disposed;
        // Bumped on every queue change: a callback acts outside the lock only while the generation
        // it read still matches, so a stale callback can never fire or re-arm after a clear/reset.
        private int generation;
        // Observed clock anchor: wall clock (UTC) and stopwatch elapsed at the same moment.
        private DateTime anchorDate;
        private TimeSpan anchorUptime;

        /// <summary>
        /// Discard all pending events and stop timing - listeners stay intact, so re-scheduling and
        /// scheduleStart() restart the whole process.
        /// </summary>
        public void scheduleClear()
        {
            if (onConsole != null) onConsole("SOLNOTECScheduler.scheduleClear()");
            lock (syncRoot)
            {
                pending.Clear();
                upcoming.Clear();
                // With 'running' false, wakeUp returns at once, and scheduleEvent only queues into
                // 'pending'.
                running = false;
                // Bumping the generation makes a callback already past its lock stop firing and
                // skip re-arming.
                generation++;
                // The timer is only stopped, not disposed; scheduleStart reuses it.
                if (timer != null) timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Discard all pending events and stop the timer while staying in the running state, so a
        /// follow-on scheduleEvent() re-arms it. Never throws: failures are traced through onException.
        /// </summary>
        public void scheduleReset()
        {
            if (onConsole != null) onConsole("SOLNOTECScheduler.scheduleReset()");
            try
            {
                lock (syncRoot)
                {
                    if (disposed) return; // disposed schedulers stay dead
                    pending.Clear();
                    upcoming.Clear();
                    generation++;
                    // 'upcoming' is empty here, so arm() stops the timer.
                    arm();
                }
            }
            catch (Exception ex) { if (onException != null) onException("SOLNOTECScheduler.scheduleReset() failed", ex); }
        }

        /// <summary>
        /// Add an event at the inserted-in-order position. Never throws: failures are traced
        /// through onException.
        /// </summary>
        public void scheduleEvent(string name, DateTime datetime)
        {
            if (onConsole != null) onConsole("SOLNOTECScheduler.scheduleEvent(name:'" + name + "', datetime:" + datetime + ")");
            try
            {
                lock (syncRoot)
                {
                    if (disposed) return; // disposed schedulers stay dead
                    SOLNOTECScheduleEvent it = new SOLNOTECScheduleEvent { name = name, datetime = datetime };
                    insert(pending, it);
                    // Before scheduleStart, events only go into 'pending'; scheduleStart builds
                    // 'upcoming' from it.
                    if (!running) return; // armed at scheduleStart() instead
                    // A past-dated event added while running is not armed.
                    if (toUtc(datetime) <= DateTime.UtcNow) {
                        if (onConsole != null) onConsole("event '" + name + "' is already past, not parsed");
                        return;
                    }
                    // Both lists hold the same instance, which lets wakeUp remove a fired event
                    // from 'pending' by reference.
                    insert(upcoming, it);
                    arm();
                }
            }
            catch (Exception ex) { if (onException != null) onException("SOLNOTECScheduler.scheduleEvent() failed", ex); }
        }

        /// <summary>
        /// Arm the one-shot timer for the queued events still in the future. Never throws: failures
        /// are traced through onException.
        /// </summary>
        public void scheduleStart()
        {
            try
            {
                lock (syncRoot)
                {
                    if (disposed) return; // disposed schedulers stay dead
                    // The bump discards callbacks from before this start.
                    generation++;
                    // Only events still in the future are armed; past ones are counted.
                    upcoming.Clear();
                    DateTime now = DateTime.UtcNow;
                    int due = 0;
                    foreach (SOLNOTECScheduleEvent ev in pending) {
                        // An event exactly at 'now' counts as due and is not armed; it stays in
                        // 'pending'.
                        if (toUtc(ev.datetime) > now) upcoming.Add(ev);
                        else due++;
                    }
                    // The anchor uses the same 'now' as the filter, so the first wakeUp measures
                    // drift from this moment.
                    anchorClock(now);
                    if (onConsole != null) onConsole("started with window " + upcoming.Count + ", still waiting " + due);
                    running = true;
                    // The timer is created disarmed, once per scheduler; arm() sets its due time.
                    if (timer == null) timer = new Timer(wakeUp, null, Timeout.Infinite, Timeout.Infinite);
                    arm();
                }
            }
            catch (Exception ex) { if (onException != null) onException("SOLNOTECScheduler.scheduleStart() failed", ex); }
        }

        /// <summary>
        /// Release the timer; a disposed scheduler ignores further calls. Never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (onConsole != null) onConsole("SOLNOTECScheduler.Dispose()");
                lock (syncRoot)
                {
                    if (disposed) return; // already disposed
                    disposed = true;
                    running = false;
                    generation++; // bails any callbacks processed outside the lock right after this
                    // The timer is disposed under the lock, so arm() sees it as null after this.
                    if (timer != null) timer.Dispose();
                    timer = null;
                }
            }
            catch (Exception) { }
        }

        // Lock held. Arm the timer for the head of the upcoming window, capped at waitCap; stop it
        // when nothing is upcoming.
        private void arm()
        {
            // Before the first scheduleStart there is no timer, so scheduleEvent and scheduleReset
            // only queue.
            if (timer == null) return;
            if (upcoming.Count == 0) {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                if (onConsole != null) onConsole("arm() no upcoming event");
                return;
            }
            // For example, a head 95 s away wakes the timer at 30 s, 60 s and 90 s, and fires on
            // the wake at 95 s. Each remaining wait is recomputed from the wall clock.
            TimeSpan wait = toUtc(upcoming[0].datetime) - DateTime.UtcNow;
            // A head already past due fires at once.
            if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
            if (wait > waitCap) wait = waitCap;
            // The timer is one-shot, with an infinite period; every wake re-arms it.
            timer.Change(wait, Timeout.InfiniteTimeSpan);
        }

        // The timer callback: detects clock changes, drains the due events, then fires or reports
        // them outside the lock and re-arms.
        private void wakeUp(object state)
        {
            try
            {
                List<SOLNOTECScheduleEvent> replay = null;
                List<SOLNOTECScheduleEvent> missed = null;
                TimeSpan shift = TimeSpan.Zero;
                int armed;
                lock (syncRoot)
                {
                    if (disposed || !running) return; // a disposed (or stopped) scheduler stops immediately
                    // The generation is captured under the lock; the callbacks below run only
                    // while it is unchanged.
                    armed = generation;
                    DateTime now = DateTime.UtcNow;
                    // Where the wall clock should be by the stopwatch since the last anchor.
                    DateTime expected = anchorDate + (uptime.Elapsed - anchorUptime);
                    // The clock is re-anchored on every wake, after 'expected' is taken, so each
                    // jump is reported once.
                    anchorClock(now);
                    // Both directions count; a gap within 2 minutes is treated as timer drift, and
                    // 'shift' stays zero.
                    if (now - expected > clockChange || expected - now > clockChange) shift = now - expected;
                    while (upcoming.Count > 0 && toUtc(upcoming[0].datetime) <= now) {
                        SOLNOTECScheduleEvent due = upcoming[0];
                        DateTime target = toUtc(due.datetime);
                        upcoming.RemoveAt(0);
                        // For example, with 'expected' 10:00:30, event 10:02 and 'now' 10:05:30,
                        // the event is missed. A missed event leaves 'upcoming' but stays in
                        // 'pending'.
                        if (target > expected && now - target > clockChange) {
                            if (onConsole != null) onConsole("event '" + due.name + "' missed badly(" + due.datetime + "), sent to callback");
                            if (missed == null) missed = new List<SOLNOTECScheduleEvent>();
                            missed.Add(due);
                        } else {
                            // Only fired events leave 'pending'.
                            pending.Remove(due);
                            if (replay == null) replay = new List<SOLNOTECScheduleEvent>();
                            replay.Add(due);
                        }
                    }
                }
                // Callbacks run OUTSIDE the lock, only while the generation still matches.
                if (replay != null)
                    foreach (SOLNOTECScheduleEvent r in replay) {
                        // After a clear, reset, start or dispose, the rest of the batch is
                        // dropped, since it was already removed from 'upcoming'.
                        if (armed != Volatile.Read(ref generation)) break;
                        fire(r);
                    }
                if (missed != null)
                    foreach (SOLNOTECScheduleEvent m in missed) {
                        if (armed != Volatile.Read(ref generation)) break;
                        try {
                            if (onEventMissed != null) onEventMissed(m);
                        } catch (Exception ex) { if (onException != null) onException("onEventMissed handling failed for " + m.name, ex); }
                    }
                // A clock change is reported after the events, even when no event was due.
                if (shift != TimeSpan.Zero) {
                    if (onConsole != null) onConsole("clock changed (total " + shift + ")");
                    try {
                        if (onClockChanged != null) onClockChanged(shift);
                    } catch (Exception ex) {
                        if (onException != null) onException("onClockChanged handling failed", ex);
                    }
                }
                // The timer is re-armed only if nothing bumped the generation meanwhile; otherwise
                // that call has already armed or stopped it.
                lock (syncRoot)
                    if (!disposed && running && armed == generation) arm();
            }
            catch (Exception ex) { if (onException != null) onException("SOLNOTECScheduler.runOne() failed", ex); }
        }

        // Fire one event: the trigger hook first with the event's datetime, seconds zeroed, then the
        // hook with the complete event. Called outside the lock.
        private void fire(SOLNOTECScheduleEvent e)
        {
            if (onConsole != null) onConsole("SOLNOTECScheduler.wakeUp() '" + e.name + "' due at " + e.datetime);
            DateTime when = e.datetime;
            try {
                // Seconds and sub-seconds are dropped and Kind is kept; for example, 10:15:42.5
                // becomes 10:15:00.
                if (onEventTriggered != null) onEventTriggered(new DateTime(when.Year, when.Month, when.Day, when.Hour, when.Minute, 0, when.Kind));
            } catch (Exception ex) { if (onException != null) onException("onEventTriggered handling failed for " + e.name, ex); }
            // Each hook has its own try, so a failing trigger handler does not skip onEventFired.
            try {
                if (onEventFired != null) onEventFired(e);
            } catch (Exception ex) { if (onException != null) onException("onEventFired handling failed for " + e.name, ex); }
        }

        // Lock held. Insert so the collection stays sorted ascending by datetime (equal datetimes
        // keep their insertion order). Scans from the TAIL, where appends land.
        private static void insert(List<SOLNOTECScheduleEvent> list, SOLNOTECScheduleEvent e)
        {
            DateTime key = toUtc(e.datetime);
            // Scanning from the tail with a strict '>' puts equal times after the existing ones,
            // and an in-order append costs one comparison.
            int i = list.Count;
            while (i > 0 && toUtc(list[i - 1].datetime) > key) i--;
            list.Insert(i, e);
        }

        // Lock held. Snapshot the observed clock: the given wall clock moment and the stopwatch elapsed.
        private void anchorClock(DateTime now)
        {
            anchorDate = now;
            anchorUptime = uptime.Elapsed;
        }

        // Conversion to UTC.
        private static DateTime toUtc(DateTime d)
        {
            // ToUniversalTime treats Unspecified as local time.
            return (d.Kind == DateTimeKind.Utc) ? d : d.ToUniversalTime();
        }
    }
}

/*
 * Holds two string maps per extension. The first holds what the host applied, read back by key.
 * The second holds the live values the extension publishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The values the host applied to an extension, and the live values it publishes to the host.
    /// </summary>
    public class CPLLCSDKExtensionData
    {
        private readonly ConcurrentDictionary<string, string> received = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> live = new ConcurrentDictionary<string, string>();
        public IReadOnlyDictionary<string, string> liveValues => this.live;
        public void apply(IDictionary<string, DriverEntityValue?> values)
        {
            // A null dictionary leaves earlier values in place; apply only adds or overwrites
            // keys, never removes them.
            if (values == null) { return; }
            foreach (var v in values)
            {
                // A null entry is stored as an empty string, so wasReceived still reports the key
                // as applied.
                this.received[v.Key] = Convert.ToString(v.Value?.Value, CultureInfo.InvariantCulture) ?? string.Empty;
            }
        }
        public bool wasReceived(string key) { return this.received.ContainsKey(key); }
        /// <summary>
        /// Null only for a key never applied, which lets callers such as the driver fall back to a
        /// default.
        /// </summary>
        public string getString(string key) { return this.received.TryGetValue(key, out string v) ? v : null; }
        /// <summary>
        /// Only text that parses as true, such as "True" or "true", gives true; a missing or other
        /// value gives false.
        /// </summary>
        public bool getBool(string key) { return bool.TryParse(this.getString(key), out bool b) && b; }
        /// <summary>
        /// A null text is stored as an empty string.
        /// </summary>
        public void setLive(string key, string text) { this.live[key] = text ?? string.Empty; }
        public void clearLive() { this.live.Clear(); }
    }
}

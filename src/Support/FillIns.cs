/*
 * Loads key/value overrides from a JSON file named after the calling assembly and serves them by
 * case-insensitive key. The constructor reads SOLNOTECPolling.FILE_DIRECTORY plus the assembly
 * name, an optional "." plus paired, and ".json". It parses the file as a list of FillInEntry and
 * trims each key and value. getParameter then returns a stored non-null value or the caller's
 * fallback.
 */
namespace SOLNOTEC.Support
{
    using Crestron.SimplSharp;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    public class FillInEntry
    {
        private string keyText;
        private string valueText;
        public FillInEntry() { }
        public string key
        {
            get => keyText;
            set => keyText = value;
        }
        public string value
        {
            get => valueText;
            set => valueText = value;
        }
    }
    public class FillIns
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public FillIns(Assembly sender, string paired = "")
        {
            string path = string.Empty;
            try
            {
                string assembly = sender.GetName().Name;
                string suffix = string.IsNullOrEmpty(paired) ? string.Empty : "." + paired;
                path = SOLNOTECPolling.FILE_DIRECTORY + assembly + suffix + ".json";
                if (!File.Exists(path)) { return; }
                List<FillInEntry> entries = JsonConvert.DeserializeObject<List<FillInEntry>>(File.ReadAllText(path));
                if (entries == null) { return; }
                foreach (FillInEntry entry in entries)
                {
                    string k = entry?.key?.Trim();
                    if (string.IsNullOrEmpty(k)) { continue; }
                    // Duplicates are not rejected: the warning is logged and the assignment below
                    // overwrites the earlier value. With keys "Host" and "host", the second
                    // entry's value is kept because keys compare case-insensitively.
                    if (this.parameters.ContainsKey(k))
                    {
                        ErrorLog.Warn("FillIns '" + path + "' duplicate key '" + k + "', later value wins");
                    }
                    this.parameters[k] = entry.value?.Trim();
                }
            }
            catch (Exception e)
            {
                // Any failure discards entries already stored, so the object serves only fallbacks
                // rather than part of a file.
                this.parameters.Clear();
                ErrorLog.Exception("FillIns '" + path + "' is malformed", e);
            }
        }
        public string getParameter(string key, string useInstead = "")
        {
            if (key == null) { return useInstead; }
            // The lookup key is trimmed like the stored keys, and a key whose JSON value was null
            // still returns useInstead.
            return (this.parameters.TryGetValue(key.Trim(), out string v) && v != null) ? v : useInstead;
        }
    }
}

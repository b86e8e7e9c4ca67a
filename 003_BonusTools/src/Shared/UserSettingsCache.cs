using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BonusTools.Shared
{
    /// <summary>
    /// Per-user (not per-license-key) cache: the user's Autodesk ID, and a signature of the
    /// settings GetEffectiveSettings last returned for them. Signature match → no settings
    /// download at all. Encrypted with the journal key like the license cache.
    /// </summary>
    public static class UserSettingsCache
    {
        /// <summary>
        /// Empty string rather than null means no known user, so comparisons need no null check.
        /// </summary>
        public static string AutodeskId { get; private set; } = "";
        public static string Signature { get; private set; }

        /// <summary>
        /// Held in memory only, like SessionSettingSources; never written by Save.
        /// </summary>
        public static string SessionSignature { get; set; }

        /// <summary>Where each setting's effective value came from, restricted to the settings
        /// that were actually changed this Revit session. "individual" (or no entry at all) =
        /// the user's own value, push it when OK is pressed; "default" = what the license
        /// default served, do not push. Held in memory only, never persisted.</summary>
        public static Dictionary<string, string> SessionSettingSources { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// A missing entry is the user's own value, so it is not the license default here, while
        /// IsIndividual treats it as not individual; the two are not negations of each other.
        /// </summary>
        public static bool IsLicenseDefault(string field)
            => SessionSettingSources.TryGetValue(field, out string source) && source == "default";

        /// <summary>Did the server supply this setting as the user's own customized value? Used by
        /// defaults-only settings (general, healthCheck) to decide whether to apply the resolved
        /// settings at startup.</summary>
        public static bool IsIndividual(string field)
            => SessionSettingSources.TryGetValue(field, out string source) && source == "individual";

        /// <summary>
        /// True if any setting this session came from the user's own values.
        /// </summary>
        public static bool HasIndividual()
            => SessionSettingSources.ContainsValue("individual");

        private static string CachePath
            => Path.Combine(PathHelper.GetKCAppsPath(), "usersettings.dat");

        /// <summary>
        /// Deleted on every Load if present; never read.
        /// </summary>
        private static string OldCachePath
            => Path.Combine(PathHelper.GetKCAppsPath(), "settingsgroup.dat");

        public static void Load()
        {
            try
            {
                // One-time cleanup of the previous cache file name and format.
                if (File.Exists(OldCachePath)) File.Delete(OldCachePath);

                // No cache file means no known user and no signature, so the next settings check
                // downloads.
                if (!File.Exists(CachePath)) { AutodeskId = ""; Signature = null; return; }

                string json = JournalEncryption.Decrypt(File.ReadAllBytes(CachePath));
                Cached cached = JsonConvert.DeserializeObject<Cached>(json);
                // A null or empty result resets to the no-user state instead of failing.
                AutodeskId = cached?.AutodeskId ?? "";
                Signature = cached?.Signature;
            }
            catch (Exception e)
            {
                // Any read, decrypt or parse failure falls back to the same no-user state as a
                // missing file.
                Logs.WriteJournalEntry("UserSettingsCache.Load failed: " + e.Message, false, Logs.MessageLevel.Info);
                AutodeskId = "";
                Signature = null;
            }
        }

        public static void Save(string autodeskId, string signature)
        {
            // Memory is updated before the write, so a failed write still affects this session but
            // is lost at the next Load.
            AutodeskId = autodeskId ?? "";
            Signature = signature;
            try
            {
                string json = JsonConvert.SerializeObject(new Cached
                {
                    AutodeskId = AutodeskId,
                    Signature = Signature
                });
                File.WriteAllBytes(CachePath, JournalEncryption.Encrypt(json));
            }
            catch (Exception e)
            {
                Logs.WriteJournalEntry("UserSettingsCache.Save failed: " + e.Message, false, Logs.MessageLevel.Info);
            }
        }

        /// <summary>
        /// Serialized form of the cache file; renaming its properties makes existing files load as
        /// empty.
        /// </summary>
        private class Cached
        {
            public string AutodeskId { get; set; }
            public string Signature { get; set; }
        }
    }
}

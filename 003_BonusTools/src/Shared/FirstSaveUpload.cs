using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BonusTools.Shared
{
    /// <summary>
    /// Tracks only the five settings in the table below; a field name not in it is skipped by
    /// Upload, and Get and Set must be kept in step with it.
    /// </summary>
    public static class FirstSaveUpload
    {
        private static readonly Dictionary<string, (string file, Type type)> Settings
            = new Dictionary<string, (string, Type)>
            {
                { "ribbon",          ("RibbonSettings.json",          typeof(RibbonSettings)) },
                { "general",         ("GeneralSettings.json",         typeof(GeneralSettings)) },
                { "elementTracking", ("ElementTrackingSettings.json", typeof(ElementTrackingSettings)) },
                { "healthCheck",     ("HealthCheckSettings.json",     typeof(HealthCheckSettings)) },
                { "windowWatcher",   ("WindowWatcherSettings.json",   typeof(WindowWatcherSettings)) }
            };

        /// <summary>What each pending setting's local file held BEFORE this Revit session overwrote
        /// it. Used to restore the user's actual local settings afterwards.</summary>
        private static readonly Dictionary<string, object> Snapshot = new Dictionary<string, object>();

        /// <summary>Capture each pending setting's local file into memory. Called BEFORE
        /// UpdateSettingsFilesFromResolved overwrites those files.</summary>
        public static void SnapshotLocalSettings()
        {
            // Cleared first so a setting read in an earlier call can't survive when its file is
            // now missing or unreadable.
            Snapshot.Clear();
            foreach (var pair in Settings)
            {
                try
                {
                    string path = Path.Combine(PathHelper.GetKCAppsPath(), pair.Value.file);
                    // A missing file leaves no snapshot entry, so Upload falls back to the
                    // server's copy for that setting.
                    if (!File.Exists(path)) continue;
                    object local = JsonConvert.DeserializeObject(File.ReadAllText(path), pair.Value.type);
                    // Only usable values are kept, so an empty or invalid ribbon counts as no
                    // local copy.
                    if (IsUsable(pair.Key, local))
                        Snapshot[pair.Key] = local;
                }
                catch (Exception e)
                {
                    // A bad file is logged and skipped; the rest are still read.
                    Logs.WriteJournalEntry("FirstSaveUpload: couldn't read " + pair.Value.file + ": " + e.Message,
                        false, Logs.MessageLevel.Info);
                }
            }
        }

        /// <summary>For each awaiting setting: make it this user's own by uploading it with
        /// force=true. The upload always happens - if there's no local copy the server's copy is
        /// re-put as-is, which still clears the flag. On success the local copy is then put
        /// back into the resolved settings, replacing the awaited value for the rest of this
        /// session; the caller's usual logic writes those files and applies the UI.</summary>
        public static bool Upload(BonusToolsService service, string licenseKey,
            List<(string Path, string Data)> pairs, AllSettings resolved)
        {
            bool applied = false;

            // A null list means nothing is awaiting its first save, so nothing is uploaded.
            foreach (string field in resolved.AwaitingFirstSave ?? new List<string>())
            {
                if (!Settings.ContainsKey(field)) continue;

                bool hadLocal = Snapshot.TryGetValue(field, out object local);
                // Without a usable local copy the server's value is re-put as-is, which still
                // makes it the user's own.
                object toPut = hadLocal ? local : Get(resolved, field);   // upload the local copy, or keep the server's
                // Skips uploading a null or invalid value, which leaves the setting awaiting.
                if (!IsUsable(field, toPut)) continue;

                bool? saved = service.PutUserSetting(licenseKey, field, pairs, toPut, force: true);
                Logs.WriteJournalEntry($"FirstSaveUpload: {field} ({(hadLocal ? "local" : "server copy")}) saved={saved?.ToString() ?? "failed"}",
                    false, Logs.MessageLevel.Info);

                // Only a confirmed save that used the local copy replaces the resolved value; a
                // server copy is already there, and a failed or null result leaves it alone.
                if (saved == true && hadLocal)
                {
                    Set(resolved, field, local);
                    applied = true;
                }
            }
            // True only if at least one resolved value was replaced, so the caller knows to
            // rewrite files and reapply the UI.
            return applied;
        }

        // Empty/unliked ribbon counts as "no local settings of this kind".
        private static bool IsUsable(string field, object data)
            => data != null && (field != "ribbon" || RibbonSettings.IsValid(data as RibbonSettings));

        private static object Get(AllSettings s, string field)
        {
            switch (field)
            {
                case "ribbon":          return s.Ribbon;
                case "general":         return s.General;
                case "elementTracking": return s.ElementTracking;
                case "healthCheck":     return s.HealthCheck;
                case "windowWatcher":   return s.WindowWatcher;
                default:                return null;
            }
        }

        /// <summary>
        /// Casts must match the table's types; an unknown field is ignored.
        /// </summary>
        private static void Set(AllSettings s, string field, object value)
        {
            switch (field)
            {
                case "ribbon":          s.Ribbon = (RibbonSettings)value; break;
                case "general":         s.General = (GeneralSettings)value; break;
                case "elementTracking": s.ElementTracking = (ElementTrackingSettings)value; break;
                case "healthCheck":     s.HealthCheck = (HealthCheckSettings)value; break;
                case "windowWatcher":   s.WindowWatcher = (WindowWatcherSettings)value; break;
            }
        }
    }
}

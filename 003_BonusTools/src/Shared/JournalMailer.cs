using System;
using System.IO;
using System.IO.Compression;
using System.Windows;

namespace BonusTools.Shared
{
    /// <summary>
    /// Zips every BonusTools journal file found in the apps Journal folder
    /// and opens the default email client with the zip attached.
    /// </summary>
    public static class JournalMailer
    {
        private const string SupportRecipient = "support@vendor.example";

        /// <summary>
        /// Zips all files in the apps Journal folder and opens an email draft
        /// to the support address with the zip attached. <paramref name="location"/>
        /// is appended to the subject line for context.
        /// </summary>
        public static void ZipAndEmailJournalFiles(string location)
        {
            // This stays null on the early return, so the cleanup below skips deletion when no
            // archive was named.
            string zipTemp = null;
            try
            {
                string journalFolder = Path.Combine(PathHelper.GetKCAppsPath(), "Journal");

                // Only top-level files are counted, so a folder holding nothing but subfolders is
                // reported as empty, although the archive step would include subfolders.
                if (!Directory.Exists(journalFolder) || Directory.GetFiles(journalFolder).Length == 0)
                {
                    MessageBox.Show(
                        "No journal files were found to send.",
                        "Bonus Tools",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                zipTemp = Path.Combine(
                    Path.GetTempPath(),
                    $"BonusTools Journal Files {DateTime.Now:yyyyMMdd_HHmmss}.zip");

                // CreateFromDirectory throws if the destination already exists, and two runs
                // within the same second produce the same timestamped name.
                if (File.Exists(zipTemp))
                    File.Delete(zipTemp);

                // False keeps the Journal folder itself out of the archive, so its contents sit at
                // the root of the zip.
                ZipFile.CreateFromDirectory(
                    journalFolder,
                    zipTemp,
                    CompressionLevel.Optimal,
                    false);

                // A null, empty or whitespace location still gives a readable subject.
                string safeLocation = string.IsNullOrWhiteSpace(location) ? "Unknown location" : location;
                string subject = "BonusTools Journal files for review - " + safeLocation;

                bool opened = MapiMail.SendWithAttachment(SupportRecipient, subject, string.Empty, zipTemp);

                if (!opened)
                {
                    MessageBox.Show(
                        "Could not open your email client. Make sure a MAPI-compatible email client (e.g. Outlook) is installed and set as your default.",
                        "Bonus Tools",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown; the temp archive is still removed by
                // the finally block.
                Logs.MessageErrorGeneral(ex, Logs.ErrorLevel.High, true, true);
            }
            finally
            {
                try
                {
                    // Clean up the temp zip.
                    if (zipTemp != null && File.Exists(zipTemp))
                        File.Delete(zipTemp);
                }
                catch { /* non-critical */ }
            }
        }
    }
}

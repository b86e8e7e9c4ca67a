/*
 * Swaps in a staged BonusTools build when LoaderApp calls ApplyIfStaged, before the main assembly
 * is loaded. If BonusTools.staged.dll and its meta file are both present and the folder is
 * writable, the DLL's SHA-256 is checked against the sha256 field of the meta text. On a match,
 * the current BonusTools.dll is copied to a backup and the staged file is copied over it. After
 * success the staged files are deleted; on a missing hash, a mismatch or any error they are
 * discarded.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BonusToolsLoader;

/// <summary>
/// Applies a staged BonusTools update at loader startup, before BonusTools.dll is
/// loaded — the one point where the main assembly cannot be locked by Revit.
/// </summary>
internal static class UpdateApplicator
{
    /// <summary>
    /// All four files live side by side in the directory passed to ApplyIfStaged.
    /// </summary>
    private const string StagedDll = "BonusTools.staged.dll";
    private const string StagedMeta = "BonusTools.staged.meta";
    private const string MainDll = "BonusTools.dll";
    private const string BackupDll = "BonusTools.backup.dll";

    internal static void ApplyIfStaged(string directory)
    {
        string stagedDll = Path.Combine(directory, StagedDll);
        string stagedMeta = Path.Combine(directory, StagedMeta);
        string mainDll = Path.Combine(directory, MainDll);
        string backupDll = Path.Combine(directory, BackupDll);

        // An update needs both the DLL and its meta file; if either is missing, nothing is touched
        // and nothing is logged.
        if (!File.Exists(stagedDll) || !File.Exists(stagedMeta))
            return;

        // A read-only folder leaves the staged files in place, so they are checked again at every
        // start.
        if (!CanWrite(directory))
        {
            Log(directory, "Install dir is read-only — skipping staged update (machine install)");
            return;
        }

        // True only between taking the backup and finishing the copy over BonusTools.dll, the
        // window in which the main file may be damaged.
        bool restoreBackup = false;
        try
        {
            string metaJson = File.ReadAllText(stagedMeta);
            string? expectedSha256 = ParseSha256(metaJson);

            if (string.IsNullOrEmpty(expectedSha256))
            {
                Log(directory, "Staged meta missing sha256 — discarding");
                Discard(stagedDll, stagedMeta);
                return;
            }

            string actual = ComputeSha256(stagedDll);
            // Both sides are hex text and case is ignored, so an uppercase hash in the meta file
            // still matches.
            if (!string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase))
            {
                Log(directory, $"Hash mismatch (expected={expectedSha256} actual={actual}) — discarding");
                Discard(stagedDll, stagedMeta);
                return;
            }

            // Without a current BonusTools.dll no backup is taken, and the staged DLL simply
            // becomes the main one.
            if (File.Exists(mainDll))
            {
                File.Copy(mainDll, backupDll, overwrite: true);
                restoreBackup = true;
            }

            File.Copy(stagedDll, mainDll, overwrite: true);
            restoreBackup = false;
            File.Delete(stagedDll);
            File.Delete(stagedMeta);

            Log(directory, $"Update applied. hash={actual} version={ParseVersion(metaJson)}");
        }
        catch (Exception ex)
        {
            Log(directory, $"ApplyIfStaged error: {ex.Message}");
            // A copy that failed partway can leave BonusTools.dll missing or cut short, so the
            // backup taken just before it is put back.
            if (restoreBackup)
                try { File.Copy(backupDll, mainDll, overwrite: true); } catch { }
            // Staged files are dropped after any error, so a failing update is not retried at the
            // next start.
            Discard(stagedDll, stagedMeta);
        }
    }

    private static void Discard(string dll, string meta)
    {
        try { if (File.Exists(dll)) File.Delete(dll); } catch { }
        try { if (File.Exists(meta)) File.Delete(meta); } catch { }
    }

    /// <summary>Probes whether the directory is writable by creating and deleting a temporary file.</summary>
    internal static bool CanWrite(string dir)
    {
        try
        {
            // A random name keeps the probe from colliding with a real file.
            string probe = Path.Combine(dir, ".w" + Guid.NewGuid().ToString("N"));
            using (File.Create(probe)) { }
            File.Delete(probe);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static string ComputeSha256(string path)
    {
        using var sha = SHA256.Create();
        using var stream = File.OpenRead(path);
        byte[] hash = sha.ComputeHash(stream);
        // Example: hash bytes 0xAB 0x01 give AB-01, then ab01.
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }

    private static string? ParseField(string json, string fieldName)
    {
        string key = $"\"{fieldName}\":\"";
        int start = json.IndexOf(key, StringComparison.Ordinal);
        if (start < 0) return null;
        start += key.Length;
        // Only the exact form "field":"value" with no spaces matches, and the value runs to the
        // next quote, so {"sha256":"ab01"} yields ab01.
        int end = json.IndexOf('"', start);
        return end < 0 ? null : json.Substring(start, end - start);
    }

    private static string? ParseSha256(string json) => ParseField(json, "sha256");
    private static string? ParseVersion(string json) => ParseField(json, "version");

    private static void Log(string dir, string message)
    {
        try
        {
            File.AppendAllText(
                Path.Combine(dir, "BonusToolsLoader.log"),
                $"{DateTime.UtcNow:O} {message}\r\n");
        }
        catch { /* never let logging break startup */ }
    }
}

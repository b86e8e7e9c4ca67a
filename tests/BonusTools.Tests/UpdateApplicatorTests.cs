/*
 * Tests UpdateApplicator.ApplyIfStaged in a private temp folder. Stage writes an old
 * BonusTools.dll plus a staged dll and its JSON meta. A matching SHA-256 swaps the new build in
 * and keeps a backup, while a different or missing digest discards the staged pair.
 */
using System.Security.Cryptography;
using BonusToolsLoader;

namespace BonusTools.Tests;

public sealed class UpdateApplicatorTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bonustools-update-").FullName;
    private readonly byte[] _staged = "new build"u8.ToArray();

    /// <summary>
    /// The recursive delete removes whatever files the applicator left in the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string In(string name) => Path.Combine(_dir, name);

    private void Stage(string meta)
    {
        File.WriteAllText(In("BonusTools.dll"), "old build");
        File.WriteAllBytes(In("BonusTools.staged.dll"), _staged);
        File.WriteAllText(In("BonusTools.staged.meta"), meta);
    }

    [Fact]
    public void StagedPairWithMatchingSha256IsApplied()
    {
        // Convert.ToHexString gives upper-case hex of the staged bytes' SHA-256, so the meta names
        // exactly the staged file's digest.
        Stage($"{{\"version\":\"2.0.0\",\"sha256\":\"{Convert.ToHexString(SHA256.HashData(_staged))}\"}}");

        UpdateApplicator.ApplyIfStaged(_dir);

        Assert.Equal(_staged, File.ReadAllBytes(In("BonusTools.dll")));
        Assert.Equal("old build", File.ReadAllText(In("BonusTools.backup.dll")));
        Assert.False(File.Exists(In("BonusTools.staged.dll")));
        Assert.False(File.Exists(In("BonusTools.staged.meta")));
    }

    [Theory]
    [InlineData("{\"sha256\":\"0000000000000000000000000000000000000000000000000000000000000000\"}")]
    [InlineData("{\"version\":\"2.0.0\"}")]
    public void StagedPairWithOtherOrNoSha256IsDiscarded(string meta)
    {
        Stage(meta);

        UpdateApplicator.ApplyIfStaged(_dir);

        Assert.Equal("old build", File.ReadAllText(In("BonusTools.dll")));
        // A discarded update leaves no backup, so the old build is copied aside only when it is
        // replaced.
        Assert.False(File.Exists(In("BonusTools.backup.dll")));
        Assert.False(File.Exists(In("BonusTools.staged.dll")));
        Assert.False(File.Exists(In("BonusTools.staged.meta")));
    }
}

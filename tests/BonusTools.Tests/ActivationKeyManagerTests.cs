/*
 * Tests ActivationKeyManager end to end against the real per-user key folder. Each test instance
 * uses a fresh random product code so runs cannot collide, and Dispose deletes any key a test left
 * behind.
 */
using System.Security.Cryptography;
using TorvaRen.Sdk;

namespace BonusTools.Tests;

public sealed class ActivationKeyManagerTests : IDisposable
{
    /// <summary>
    /// The N format gives 32 hex digits without hyphens, so the code stays a plain file name.
    /// </summary>
    private readonly string _product = "bonustools-tests-" + Guid.NewGuid().ToString("N");

    public void Dispose() => ActivationKeyManager.DeleteActivationKey(_product);

    [Fact]
    public void SavedKeyIsStoredEncryptedReadBackAndDeleted()
    {
        ActivationKeyManager.SaveActivationKey("AAAA-BBBB-CCCC-DDDD", "secret", _product);

        Assert.True(ActivationKeyManager.HasActivationKey(_product));
        // The extension is matched by wildcard, and Single fails unless exactly one file was
        // written for the product.
        string file = Directory.GetFiles(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorvaRen", "ActivationKeys"),
            _product + ".*").Single();
        // The stored text must not contain the plain key, which shows that only the encrypted form
        // reaches storage.
        Assert.DoesNotContain("AAAA-BBBB", File.ReadAllText(file));
        Assert.Equal("AAAA-BBBB-CCCC-DDDD", ActivationKeyManager.ReadActivationKey("secret", _product));

        Assert.True(ActivationKeyManager.DeleteActivationKey(_product));
        Assert.False(ActivationKeyManager.HasActivationKey(_product));
        Assert.Null(ActivationKeyManager.ReadActivationKey("secret", _product));
        // A second delete finds nothing and returns false.
        Assert.False(ActivationKeyManager.DeleteActivationKey(_product));
    }

    [Fact]
    public void WrongPassphraseFails()
    {
        ActivationKeyManager.SaveActivationKey("AAAA-BBBB-CCCC-DDDD", "secret", _product);
        // ThrowsAny also accepts exception types derived from CryptographicException.
        Assert.ThrowsAny<CryptographicException>(() => ActivationKeyManager.ReadActivationKey("other", _product));
    }

    [Fact]
    public void BlankArgumentsThrow()
    {
        Assert.Throws<ArgumentException>("activationKey", () => ActivationKeyManager.SaveActivationKey(" ", "secret", _product));
        Assert.Throws<ArgumentException>("passphrase", () => ActivationKeyManager.SaveActivationKey("KEY", "", _product));
        Assert.Throws<ArgumentException>("productCode", () => ActivationKeyManager.SaveActivationKey("KEY", "secret", ""));
        Assert.Throws<ArgumentException>("passphrase", () => ActivationKeyManager.ReadActivationKey(" ", _product));
        Assert.Throws<ArgumentException>("productCode", () => ActivationKeyManager.ReadActivationKey("secret", ""));
        Assert.Throws<ArgumentException>("productCode", () => ActivationKeyManager.DeleteActivationKey(""));
        Assert.Throws<ArgumentException>("productCode", () => ActivationKeyManager.HasActivationKey(""));
        // None of the rejected calls may have stored a key.
        Assert.False(ActivationKeyManager.HasActivationKey(_product));
    }
}

using TorvaRen.Sdk.Internal;
using TorvaRen.Sdk.Storage;

namespace TorvaRen.Sdk;

/// <summary>
/// Provides high-level methods for managing encrypted activation keys.
/// </summary>
/// <remarks>
/// <para>
/// This class handles the encryption and storage of activation keys,
/// providing a simple API for saving, reading, and deleting keys.
/// </para>
/// </remarks>
public static class ActivationKeyManager
{
    /// <summary>
    /// Saves an encrypted activation key using the specified storage provider.
    /// </summary>
    /// <param name="activationKey">The activation key to encrypt and save.</param>
    /// <param name="passphrase">The passphrase used for encryption. Required.</param>
    /// <param name="productCode">The product code for storage key naming.</param>
    /// <param name="storageProvider">The storage provider. If null, uses <see cref="FileSystemKeyStorageProvider"/>.</param>
    /// <exception cref="ArgumentException">Thrown when activationKey, passphrase or productCode is null or empty.</exception>
    /// <example>
    /// <code>
    /// var provider = new FileSystemKeyStorageProvider();
    /// ActivationKeyManager.SaveActivationKey("XXXX-XXXX-XXXX-XXXX", "my-secure-passphrase", "my-product", provider);
    /// </code>
    /// </example>
    public static void SaveActivationKey(
        string activationKey,
        string passphrase,
        string productCode,
        IActivationKeyStorageProvider? storageProvider = null)
    {
        // IsNullOrWhiteSpace also rejects whitespace-only strings such as "   ", which is stricter
        // than the null-or-empty wording in the messages. All three checks run before any provider
        // is created or any encryption is done, so invalid input never reaches storage.
        if (string.IsNullOrWhiteSpace(activationKey))
        {
            throw new ArgumentException("Activation key cannot be null or empty.", nameof(activationKey));
        }

        if (string.IsNullOrWhiteSpace(passphrase))
        {
            throw new ArgumentException("Passphrase cannot be null or empty.", nameof(passphrase));
        }

        if (string.IsNullOrWhiteSpace(productCode))
        {
            throw new ArgumentException("Product code cannot be null or empty.", nameof(productCode));
        }

        // A null provider gets a fresh FileSystemKeyStorageProvider on each call. Read, Delete and
        // Exists must use the same kind of provider as the Save call, or they will look in a
        // different place.
        var provider = storageProvider ?? new FileSystemKeyStorageProvider();
        // Encryption runs before the provider is called, so the provider only ever receives the
        // encrypted form and never sees the plain activation key or the passphrase.
        var encryptedKey = ActivationKeyEncryptor.Encrypt(activationKey, passphrase);

        provider.Save(productCode, encryptedKey);
    }

    /// <summary>
    /// Reads and decrypts a stored activation key.
    /// </summary>
    /// <param name="passphrase">The passphrase used for decryption. Required.</param>
    /// <param name="productCode">The product code used for storage.</param>
    /// <param name="storageProvider">The storage provider. If null, uses <see cref="FileSystemKeyStorageProvider"/>.</param>
    /// <returns>The decrypted activation key, or null if no key is stored.</returns>
    /// <exception cref="ArgumentException">Thrown when passphrase or productCode is null or empty.</exception>
    /// <example>
    /// <code>
    /// var provider = new FileSystemKeyStorageProvider();
    /// var key = ActivationKeyManager.ReadActivationKey("my-secure-passphrase", "my-product", provider);
    /// </code>
    /// </example>
    public static string? ReadActivationKey(
        string passphrase,
        string productCode,
        IActivationKeyStorageProvider? storageProvider = null)
    {
        if (string.IsNullOrWhiteSpace(passphrase))
        {
            throw new ArgumentException("Passphrase cannot be null or empty.", nameof(passphrase));
        }

        if (string.IsNullOrWhiteSpace(productCode))
        {
            throw new ArgumentException("Product code cannot be null or empty.", nameof(productCode));
        }

        var provider = storageProvider ?? new FileSystemKeyStorageProvider();
        var encryptedKey = provider.Read(productCode);

        // A null from the provider means nothing is stored for this product code, and it is
        // returned as null instead of being passed to Decrypt. The passphrase is still validated
        // above, so a blank passphrase throws even when no key exists.
        if (encryptedKey is null)
        {
            return null;
        }

        return ActivationKeyEncryptor.Decrypt(encryptedKey, passphrase);
    }

    /// <summary>
    /// Deletes the stored activation key.
    /// </summary>
    /// <param name="productCode">The product code used for storage.</param>
    /// <param name="storageProvider">The storage provider. If null, uses <see cref="FileSystemKeyStorageProvider"/>.</param>
    /// <returns>The result reported by the storage provider's delete operation.</returns>
    public static bool DeleteActivationKey(string productCode, IActivationKeyStorageProvider? storageProvider = null)
    {
        // Deleting needs no passphrase, so a key can be removed without being able to decrypt it.
        if (string.IsNullOrWhiteSpace(productCode))
        {
            throw new ArgumentException("Product code cannot be null or empty.", nameof(productCode));
        }

        var provider = storageProvider ?? new FileSystemKeyStorageProvider();
        // The bool comes straight from the provider. Its meaning, such as whether false means
        // nothing was stored, is set by the provider.
        return provider.Delete(productCode);
    }

    /// <summary>
    /// Checks whether an activation key is stored.
    /// </summary>
    /// <param name="productCode">The product code to check.</param>
    /// <param name="storageProvider">The storage provider. If null, uses <see cref="FileSystemKeyStorageProvider"/>.</param>
    /// <returns>True if an activation key is stored.</returns>
    public static bool HasActivationKey(string productCode, IActivationKeyStorageProvider? storageProvider = null)
    {
        // Only presence is checked here. True does not mean the stored value will decrypt with a
        // given passphrase.
        if (string.IsNullOrWhiteSpace(productCode))
        {
            throw new ArgumentException("Product code cannot be null or empty.", nameof(productCode));
        }

        var provider = storageProvider ?? new FileSystemKeyStorageProvider();
        return provider.Exists(productCode);
    }
}

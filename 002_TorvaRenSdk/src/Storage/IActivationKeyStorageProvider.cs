namespace TorvaRen.Sdk.Storage;

/// <summary>
/// Stores encrypted activation keys, one a product code. Providers only ever see the encrypted
/// form.
/// </summary>
public interface IActivationKeyStorageProvider
{
    /// <summary>Stores the encrypted key, replacing any key stored for the product code.</summary>
    void Save(string productCode, string encryptedKey);

    /// <summary>Returns the stored encrypted key, or null when nothing is stored.</summary>
    string? Read(string productCode);

    /// <summary>Returns true when a key was stored and is now deleted.</summary>
    bool Delete(string productCode);

    bool Exists(string productCode);
}

/*
 * Stores each product's encrypted activation key as a text file named after the product code. For
 * example, code abc maps to TorvaRen/ActivationKeys/abc.key under local application data. When no
 * file exists, Read answers null and Delete returns false.
 */
namespace TorvaRen.Sdk.Storage;

/// <summary>
/// Keeps one file a product code in a TorvaRen/ActivationKeys folder under the user's local
/// application data.
/// </summary>
public class FileSystemKeyStorageProvider : IActivationKeyStorageProvider
{
    private readonly string _directory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "TorvaRen", "ActivationKeys");

    public void Save(string productCode, string encryptedKey)
    {
        // WriteAllText throws when the folder is missing, so the folder is created first on every
        // save; the call does nothing if it already exists.
        Directory.CreateDirectory(_directory);
        File.WriteAllText(GetPath(productCode), encryptedKey);
    }

    public string? Read(string productCode)
    {
        string path = GetPath(productCode);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public bool Delete(string productCode)
    {
        string path = GetPath(productCode);
        if (!File.Exists(path))
        {
            return false;
        }

        File.Delete(path);
        return true;
    }

    public bool Exists(string productCode) => File.Exists(GetPath(productCode));

    private string GetPath(string productCode) => Path.Combine(_directory, productCode + ".key");
}

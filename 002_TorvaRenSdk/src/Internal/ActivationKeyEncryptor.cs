using System.Security.Cryptography;
using System.Text;

namespace TorvaRen.Sdk.Internal;

/// <summary>
/// Encrypts activation keys with AES-GCM under a key derived from the passphrase (PBKDF2-SHA256,
/// random salt), so a wrong passphrase fails authentication instead of returning garbage.
/// </summary>
internal static class ActivationKeyEncryptor
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;
    private const int Iterations = 100_000;

    /// <summary>Returns base64 text holding salt, nonce, tag and ciphertext, in that order.</summary>
    public static string Encrypt(string activationKey, string passphrase)
    {
        byte[] plain = Encoding.UTF8.GetBytes(activationKey);
        byte[] data = new byte[SaltSize + NonceSize + TagSize + plain.Length];
        Span<byte> salt = data.AsSpan(0, SaltSize);
        Span<byte> nonce = data.AsSpan(SaltSize, NonceSize);
        RandomNumberGenerator.Fill(salt);
        RandomNumberGenerator.Fill(nonce);

        using var aes = new AesGcm(DeriveKey(passphrase, salt), TagSize);
        aes.Encrypt(nonce, plain, data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize));
        return Convert.ToBase64String(data);
    }

    /// <exception cref="CryptographicException">The passphrase is wrong or the text was altered.</exception>
    public static string Decrypt(string encryptedKey, string passphrase)
    {
        byte[] data = Convert.FromBase64String(encryptedKey);
        ReadOnlySpan<byte> salt = data.AsSpan(0, SaltSize);
        byte[] plain = new byte[data.Length - SaltSize - NonceSize - TagSize];

        using var aes = new AesGcm(DeriveKey(passphrase, salt), TagSize);
        aes.Decrypt(data.AsSpan(SaltSize, NonceSize), data.AsSpan(SaltSize + NonceSize + TagSize),
            data.AsSpan(SaltSize + NonceSize, TagSize), plain);
        return Encoding.UTF8.GetString(plain);
    }

    private static byte[] DeriveKey(string passphrase, ReadOnlySpan<byte> salt) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passphrase), salt, Iterations, HashAlgorithmName.SHA256, KeySize);
}

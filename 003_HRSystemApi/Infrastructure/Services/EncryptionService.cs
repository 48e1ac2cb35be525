/*
 * Encrypts and decrypts strings with one AES key derived at construction; each ciphertext carries
 * its own IV in its first 16 bytes, so equal inputs give different outputs.
 */
using System.Security.Cryptography;
using System.Text;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Configuration;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// AES-256-CBC with a fresh IV per value, prepended to the cipher text, all Base64. The 256-bit
/// key is the SHA-256 of Encryption:Key.
/// </summary>
public class EncryptionService : IEncryptionService
{
    private readonly byte[] _key;

    public EncryptionService(IConfiguration configuration)
    {
        var secret = configuration["Encryption:Key"];
        if (string.IsNullOrWhiteSpace(secret))
            throw new InvalidOperationException("Encryption:Key is not configured.");
        // Hashing makes the key 32 bytes whatever the secret's length.
        _key = SHA256.HashData(Encoding.UTF8.GetBytes(secret));
    }

    public string Encrypt(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = _key;
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        // A 5-byte text pads to one 16-byte block, so 16 IV bytes plus 16 cipher bytes give 32
        // bytes, or 44 Base64 characters.
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
    }

    public string Decrypt(string encryptedText)
    {
        var data = Convert.FromBase64String(encryptedText);
        using var aes = Aes.Create();
        aes.Key = _key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}

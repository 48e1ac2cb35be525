namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service for encrypting and decrypting sensitive data
/// </summary>
public interface IEncryptionService
{
    /// <summary>
    /// Encrypts plain text using AES-256-CBC
    /// </summary>
    /// <param name="plainText">Text to encrypt</param>
    /// <returns>Base64-encoded encrypted text with IV prepended</returns>
    string Encrypt(string plainText);
    
    /// <summary>
    /// Decrypts text that was encrypted with Encrypt()
    /// </summary>
    /// <param name="encryptedText">Base64-encoded encrypted text with IV</param>
    /// <returns>Decrypted plain text</returns>
    string Decrypt(string encryptedText);
}

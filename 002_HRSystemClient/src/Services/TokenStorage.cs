using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace HRSystem.Client.Services;

/// <summary>
/// Keeps one access/refresh pair in memory, mirrored to a file in the roaming AppData HRSystem
/// folder.
/// </summary>
public class TokenStorage : ITokenStorage
{
    private readonly string _tokenFilePath;
    private readonly bool _useProtectedStorage;
    private TokenData? _tokenData;

    public TokenStorage(AppConfiguration configuration)
    {
        // All installations keep their tokens encrypted with DPAPI in
        // tokens.dat; an older plaintext tokens.json is migrated on load.
        _useProtectedStorage = true;
        _tokenFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "HRSystem",
            _useProtectedStorage ? "tokens.dat" : "tokens.json");
        // Loading here means the getters reflect the disk state right after construction. Any load
        // failure leaves no tokens.
        LoadTokens();
    }

    public string? GetAccessToken()
    {
        return _tokenData?.AccessToken;
    }

    public string? GetRefreshToken()
    {
        return _tokenData?.RefreshToken;
    }

    public void SaveTokens(string accessToken, string refreshToken)
    {
        _tokenData = new TokenData
        {
            AccessToken = accessToken,
            RefreshToken = refreshToken,
            SavedAt = DateTime.UtcNow
        };
        // Memory is updated first. Write errors are swallowed, so after a failed write the tokens
        // last only for this process.
        SaveTokensToFile();
    }

    public void ClearTokens()
    {
        // Memory is cleared even if the delete fails. In that case the old file is loaded again at
        // the next start.
        _tokenData = null;
        try
        {
            if (File.Exists(_tokenFilePath))
            {
                File.Delete(_tokenFilePath);
            }
        }
        catch
        {
            // Ignore errors when deleting token file
        }
    }

    public bool HasValidToken()
    {
        // This checks only that an access token is present. Neither expiry nor SavedAt is
        // examined.
        return !string.IsNullOrEmpty(_tokenData?.AccessToken);
    }

    private void LoadTokens()
    {
        try
        {
            if (!File.Exists(_tokenFilePath))
            {
                // A missing file triggers the migration attempt from the legacy plaintext file.
                TryMigrateLegacyPlaintextTokens();
                return;
            }

            var json = _useProtectedStorage
                ? Unprotect(File.ReadAllBytes(_tokenFilePath))
                : File.ReadAllText(_tokenFilePath);

            // A file holding JSON null deserializes to null, which is treated as no tokens.
            _tokenData = JsonSerializer.Deserialize<TokenData>(json);
        }
        catch
        {
            // Any decrypt/parse failure: drop the cached tokens so the user
            // has to log in again rather than being alerted about a bad cache file.
            _tokenData = null;
        }
    }

    /// <summary>
    /// One-time upgrade path: an installation that predates encrypted storage left
    /// its tokens as plaintext in tokens.json. Pick them up, re-save them encrypted,
    /// and remove the plaintext copy; on any failure the user simply re-logs in,
    /// same as a missing cache file.
    /// </summary>
    private void TryMigrateLegacyPlaintextTokens()
    {
        // When tokens.json is the primary file, there is nothing to move.
        if (!_useProtectedStorage)
        {
            return;
        }

        var legacyPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "HRSystem",
            "tokens.json");

        if (!File.Exists(legacyPath))
        {
            return;
        }

        try
        {
            var json = File.ReadAllText(legacyPath);
            _tokenData = JsonSerializer.Deserialize<TokenData>(json);
            // If the file parses to null, the legacy file is left in place.
            if (_tokenData != null)
            {
                // SaveTokensToFile swallows its own errors, so the legacy file is deleted even if
                // the encrypted write failed. The tokens then live only in memory.
                SaveTokensToFile();
                File.Delete(legacyPath);
            }
        }
        catch
        {
            // This also runs when only the delete failed. Memory is then emptied, but tokens.dat
            // was written and loads at the next start.
            _tokenData = null;
        }
    }

    private void SaveTokensToFile()
    {
        try
        {
            var folder = Path.GetDirectoryName(_tokenFilePath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Protected storage encrypts the same indented JSON.
            var json = JsonSerializer.Serialize(_tokenData, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            if (_useProtectedStorage)
            {
                // DPAPI binds the ciphertext to the current Windows user, so a
                // file copy or another account running the client does not
                // recover usable tokens.
                File.WriteAllBytes(_tokenFilePath, Protect(json));
            }
            else
            {
                File.WriteAllText(_tokenFilePath, json);
            }
        }
        catch
        {
            // Ignore errors when saving token file
        }
    }

    private static byte[] Protect(string json)
    {
        // No entropy is passed, and Unprotect must match by also passing null.
        return ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
    }

    private static string Unprotect(byte[] protectedBytes)
    {
        // This throws on data that is corrupt or was protected by another Windows user. LoadTokens
        // catches that.
        var plain = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(plain);
    }

    private class TokenData
    {
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        /// <summary>
        /// This is written in UTC and never read back by this class.
        /// </summary>
        public DateTime SavedAt { get; set; }
    }
}

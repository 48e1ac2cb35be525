/*
 * Checks passwords against the stored SecuritySettings and generates random passwords meant to
 * satisfy those same settings. Both public methods read settings through GetSettings, which loads
 * the first SecuritySettings row and caches it on this instance. If loading fails or no row
 * exists, a default-constructed SecuritySettings is used and the load is tried again on the next
 * call. Generation draws characters from RandomNumberGenerator, then shuffles them so the
 * guaranteed characters are not at fixed positions.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text;

namespace HRSystem.Application.Services;

public class PasswordPolicyService : IPasswordPolicyService
{
    private readonly IRepository<SecuritySettings> _repository;
    private readonly ILogger<PasswordPolicyService> _logger;
    /// <summary>
    /// Stays null while no row has been loaded, which is what makes GetSettings retry the load on a
    /// later call.
    /// </summary>
    private SecuritySettings? _cachedSettings;

    public PasswordPolicyService(IRepository<SecuritySettings> repository, ILogger<PasswordPolicyService> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public Result<bool> ValidatePassword(string password)
    {
        var settings = GetSettings();
        var errors = new List<string>();

        // Every rule is checked and all messages are joined with spaces into one Failure. "abc"
        // with a minimum of 8 and uppercase required yields two messages. Length counts UTF-16
        // code units, and "special" means any character that is not a letter or digit, a space
        // included.
        if (password.Length < settings.MinimumCharLength)
        {
            errors.Add($"Password must be at least {settings.MinimumCharLength} characters long.");
        }

        if (settings.RequireUppercase && !password.Any(char.IsUpper))
        {
            errors.Add("Password must contain at least one uppercase letter.");
        }

        if (settings.RequireLowercase && !password.Any(char.IsLower))
        {
            errors.Add("Password must contain at least one lowercase letter.");
        }

        if (settings.RequireNumbers && !password.Any(char.IsDigit))
        {
            errors.Add("Password must contain at least one number.");
        }

        if (settings.RequireSpecialChars && !password.Any(ch => !char.IsLetterOrDigit(ch)))
        {
            errors.Add("Password must contain at least one special character.");
        }

        return errors.Count > 0
            ? Result<bool>.Failure(string.Join(" ", errors))
            : Result<bool>.Success(true);
    }

    public string GenerateCompliantPassword()
    {
        var settings = GetSettings();
        const int defaultMinimumLength = 12;

        // The generated length is never below 12: a minimum of 8 gives 12, and a minimum of 16
        // gives 16.
        var requiredLength = Math.Max(settings.MinimumCharLength, defaultMinimumLength);
        // These sets leave out easily confused characters such as I, O, l, 0 and 1.
        const string uppercase = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        const string lowercase = "abcdefghjkmnpqrstuvwxyz";
        const string digits = "23456789";
        const string specials = "!@#$%^&*";

        var pool = new StringBuilder();
        var passwordChars = new StringBuilder();

        // Must-have characters
        if (settings.RequireUppercase)
        {
            // Each required class adds its set to the fill pool and puts one guaranteed character
            // into the password; with all four classes required, 4 characters are fixed and 8 more
            // are filled from the combined pool.
            pool.Append(uppercase);
            passwordChars.Append(uppercase[RandomNumberGenerator.GetInt32(uppercase.Length)]);
        }

        if (settings.RequireLowercase)
        {
            pool.Append(lowercase);
            passwordChars.Append(lowercase[RandomNumberGenerator.GetInt32(lowercase.Length)]);
        }

        if (settings.RequireNumbers)
        {
            pool.Append(digits);
            passwordChars.Append(digits[RandomNumberGenerator.GetInt32(digits.Length)]);
        }

        if (settings.RequireSpecialChars)
        {
            pool.Append(specials);
            passwordChars.Append(specials[RandomNumberGenerator.GetInt32(specials.Length)]);
        }

        var fillPool = pool.ToString();
        // When no class is required, the pool falls back to letters and digits, and all 12 or more
        // characters come from the fill step.
        if (string.IsNullOrEmpty(fillPool))
        {
            fillPool = uppercase + lowercase + digits;
        }

        // Fill remaining spots
        var remaining = requiredLength - passwordChars.Length;
        // At most four characters are guaranteed and requiredLength is at least 12, so remaining
        // is at least 8; one random byte is drawn per character and reduced modulo the pool
        // length.
        var randomBytes = RandomNumberGenerator.GetBytes(remaining);
        var fillChars = new char[remaining];
        for (int i = 0; i < remaining; i++)
        {
            fillChars[i] = fillPool[randomBytes[i] % fillPool.Length];
        }

        // Shuffle
        return Shuffle(passwordChars.ToString() + new string(fillChars));
    }

    /// <summary>
    /// Blocks synchronously on the async repository call so that both public methods can stay
    /// synchronous.
    /// </summary>
    private SecuritySettings GetSettings()
    {
        if (_cachedSettings != null) return _cachedSettings;

        try
        {
            _cachedSettings = _repository.GetAllAsync().GetAwaiter().GetResult().FirstOrDefault();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load security settings for password policy; using defaults.");
        }

        // The default object is returned but not cached, so _cachedSettings stays null until a
        // real row loads.
        return _cachedSettings ?? new SecuritySettings();
    }

    private static string Shuffle(string input)
    {
        var chars = input.ToCharArray();
        var randomBytes = RandomNumberGenerator.GetBytes(chars.Length);

        // Fisher-Yates shuffle using crypto randomness
        for (int i = chars.Length - 1; i > 0; i--)
        {
            // j falls between 0 and i, taken from a byte drawn up front for position i, and
            // characters i and j are then swapped.
            int j = randomBytes[i] % (i + 1);
            (chars[i], chars[j]) = (chars[j], chars[i]);
        }

        return new string(chars);
    }
}

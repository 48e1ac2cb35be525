namespace HRSystem.Application.Interfaces;

/// <summary>
/// Password hashing abstraction so the Application layer
/// stays free of crypto details.
/// </summary>
public interface IPasswordHasher
{
    /// <summary>Hashes a plaintext password.</summary>
    string HashPassword(string password);

    /// <summary>Returns true when the plaintext password matches the supplied hash.</summary>
    bool VerifyPassword(string password, string passwordHash);
}

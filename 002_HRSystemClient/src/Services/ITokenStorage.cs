namespace HRSystem.Client.Services;

/// <summary>
/// Token storage interface
/// </summary>
public interface ITokenStorage
{
    /// <summary>Get stored access token</summary>
    string? GetAccessToken();
    
    /// <summary>Get stored refresh token</summary>
    string? GetRefreshToken();
    
    /// <summary>Save tokens to storage</summary>
    void SaveTokens(string accessToken, string refreshToken);
    
    /// <summary>Clear all stored tokens</summary>
    void ClearTokens();
    
    /// <summary>Check if valid tokens exist</summary>
    bool HasValidToken();
}

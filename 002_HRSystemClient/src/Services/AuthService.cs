/*
 * Signs the user in by email, phone or employee code, refreshes and ends the session, and drives
 * the password-reset steps through the API client. The three sign-ins and the refresh all go
 * through SignInAsync. On a non-null answer it saves both tokens to the token storage and sets the
 * access token on the API client, so later calls on that client carry it. The profile and reset
 * calls neither read nor change the stored tokens.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Sign-in, tokens and password reset through the server's api/auth routes; a successful
/// sign-in or refresh stores the new tokens and puts the access token on every request.
/// </summary>
public class AuthService : IAuthService
{
    private readonly IApiClient _apiClient;
    private readonly ITokenStorage _tokenStorage;

    public AuthService(IApiClient apiClient, ITokenStorage tokenStorage)
    {
        _apiClient = apiClient;
        _tokenStorage = tokenStorage;
    }

    public Task<AuthResponseDto?> LoginAsync(string email, string password) =>
        SignInAsync("api/auth/login", new LoginDto(email, password));

    public Task<AuthResponseDto?> LoginWithPhoneAsync(string phoneNumber, string password) =>
        SignInAsync("api/auth/login/phone", new LoginWithPhoneDto(phoneNumber, password));

    public Task<AuthResponseDto?> LoginWithEmployeeCodeAsync(string employeeCode, string password) =>
        SignInAsync("api/auth/login/employee-code", new LoginWithEmployeeCodeDto(employeeCode, password));

    public async Task<bool> LogoutAsync()
    {
        // The stored refresh token is sent, or an empty string when none is stored. The method
        // returns true once the post completes without throwing, and it does not clear the tokens
        // held locally.
        await _apiClient.PostSuccessAsync("api/auth/logout", new RefreshTokenDto(_tokenStorage.GetRefreshToken() ?? string.Empty));
        return true;
    }

    public Task<UserDto?> GetCurrentUserAsync() => _apiClient.GetAsync<UserDto?>("api/auth/me");

    public Task<CurrentSessionDto?> GetCurrentSessionAsync() => _apiClient.GetAsync<CurrentSessionDto?>("api/auth/session");

    /// <summary>
    /// Without a stored refresh token no request is made and the result is false. An ApiException
    /// also becomes false, while other exceptions still propagate. On success, SignInAsync has
    /// already replaced the stored tokens and the header.
    /// </summary>
    public async Task<bool> RefreshTokenAsync()
    {
        var refreshToken = _tokenStorage.GetRefreshToken();
        if (string.IsNullOrEmpty(refreshToken))
            return false;
        try
        {
            return await SignInAsync("api/auth/refresh", new RefreshTokenDto(refreshToken)) is not null;
        }
        catch (ApiException)
        {
            return false;
        }
    }

    public Task<ForgotPasswordResponseDto?> RequestPasswordResetCodeAsync(string email) =>
        _apiClient.PostAsync<ForgotPasswordResponseDto?>("api/auth/forgot-password", new ForgotPasswordRequestDto(email));

    public Task<ForgotPasswordResponseDto?> ResendPasswordResetCodeAsync(string email) =>
        _apiClient.PostAsync<ForgotPasswordResponseDto?>("api/auth/forgot-password/resend", new ResendResetCodeDto(email));

    public Task<VerifyResetCodeResponseDto?> VerifyPasswordResetCodeAsync(string email, string code) =>
        _apiClient.PostAsync<VerifyResetCodeResponseDto?>("api/auth/forgot-password/verify", new VerifyResetCodeDto(email, code));

    public Task<ResetPasswordResponseDto?> ResetPasswordAsync(ResetPasswordDto dto) =>
        _apiClient.PostAsync<ResetPasswordResponseDto?>("api/auth/reset-password", dto);

    private async Task<AuthResponseDto?> SignInAsync(string endpoint, object body)
    {
        // A null answer stores nothing, so the previous tokens and header stay in place.
        var response = await _apiClient.PostAsync<AuthResponseDto?>(endpoint, body);
        if (response is not null)
        {
            _tokenStorage.SaveTokens(response.AccessToken, response.RefreshToken);
            _apiClient.SetAuthToken(response.AccessToken);
        }
        return response;
    }
}

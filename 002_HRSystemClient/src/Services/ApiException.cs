namespace HRSystem.Client.Services;

/// <summary>
/// A request the server refused or could not answer; the message is the server's own.
/// </summary>
public class ApiException : Exception
{
    public ApiException(string message, int statusCode, string? errorCode = null) : base(message)
    {
        StatusCode = statusCode;
        ErrorCode = errorCode;
    }

    public int StatusCode { get; }

    public string? ErrorCode { get; }
}

/*
 * Carries either a success value or failure details. The static factories build instances, and
 * both constructors keep Error equal to the first entry of Errors, so callers can read a single
 * message or the full list.
 */
using System.Collections.Generic;

namespace HRSystem.Application.Common;

/// <summary>
/// Enhanced Result type for better error handling
/// Supports multiple error messages and error codes
/// </summary>
public record Result<T>
{
    public bool IsSuccess { get; init; }
    public T? Data { get; init; }
    public string? Error { get; init; }
    public string? ErrorCode { get; init; }
    public List<string> Errors { get; init; } = new();

    public Result(bool isSuccess, T? data, string? error = null)
    {
        IsSuccess = isSuccess;
        Data = data;
        Error = error;
        if (error != null)
        {
            Errors.Add(error);
        }
    }

    public Result(bool isSuccess, T? data, List<string> errors)
    {
        IsSuccess = isSuccess;
        Data = data;
        // The caller's list becomes Errors as given. Error takes its first item, or null when the
        // list is empty, so Failure(new List<string>()) yields a failure with no message at all.
        Errors = errors;
        Error = errors.Count > 0 ? errors[0] : null;
    }

    public static Result<T> Success(T data) => 
        new(true, data);

    public static Result<T> Failure(string error) => 
        new(false, default, error);

    /// <summary>
    /// ErrorCode is set by an object initializer after the constructor has run, so Errors still
    /// holds just the one message.
    /// </summary>
    public static Result<T> Failure(string error, string errorCode) => 
        new(false, default, error) { ErrorCode = errorCode };

    public static Result<T> Failure(List<string> errors) => 
        new(false, default, errors);
}

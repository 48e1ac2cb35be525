/*
 * Gives a type one awaitable RefreshAsync call that callers can use without knowing the concrete
 * type.
 */
namespace HRSystem.Client.ViewModels;

public interface IRefreshable
{
    Task RefreshAsync();
}

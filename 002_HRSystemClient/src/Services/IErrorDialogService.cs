/*
 * Shows an error to the user with a title and a message.
 */
namespace HRSystem.Client.Services;

public interface IErrorDialogService
{
    void ShowError(string title, string message);
}

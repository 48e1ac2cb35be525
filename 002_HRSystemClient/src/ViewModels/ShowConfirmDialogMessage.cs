namespace HRSystem.Client.ViewModels;

/// <summary>Asks the shell to show the confirm-new-employee dialog for the wizard's employee.</summary>
public record ShowConfirmDialogMessage(string FullName, string WorkEmail);

namespace HRSystem.Client.ViewModels;

/// <summary>Sent after an employee's contracts changed, so views of that employee reload.</summary>
public record EmployeeContractChangedMessage(Guid EmployeeId);

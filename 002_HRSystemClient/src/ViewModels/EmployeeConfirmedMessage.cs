namespace HRSystem.Client.ViewModels;

/// <summary>The confirm-new-employee dialog's answer: save the employee, and whether to mail an invitation.</summary>
public record EmployeeConfirmedMessage(bool SendInvitationEmail);

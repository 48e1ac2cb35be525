namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>One step of a leave request's timeline; State is "done" or "active".</summary>
public record ApprovalStep(string Title, string Subtitle, string State);

/// <summary>A file attached to a leave request.</summary>
public record AttachmentItem(string FileName, string Size);

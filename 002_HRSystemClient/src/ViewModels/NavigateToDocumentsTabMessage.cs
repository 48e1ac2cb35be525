/*
 * Immutable message carrying the index of a documents tab.
 */
namespace HRSystem.Client.ViewModels
{
    public record NavigateToDocumentsTabMessage(int TabIndex);
}

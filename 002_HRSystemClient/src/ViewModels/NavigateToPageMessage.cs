/*
 * Immutable message carrying the PageKey of the page to navigate to.
 */
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels
{
    public record NavigateToPageMessage(PageKey PageKey);
}

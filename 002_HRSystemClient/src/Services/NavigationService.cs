/*
 * Navigates by resolving a view model of type T from the DI container, storing it as
 * CurrentContent and raising Navigated with it so a listener can display it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace HRSystem.Client.Services
{
    public class NavigationService : INavigationService
    {
        private readonly IServiceProvider _serviceProvider;
        private object? _currentContent;

        public event EventHandler<object>? Navigated;

        public object? CurrentContent => _currentContent;

        public NavigationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void NavigateTo<T>() where T : class
        {
            // Resolve the ViewModel from DI
            var viewModel = _serviceProvider.GetRequiredService<T>();
            // GetRequiredService throws if T is not registered, in which case CurrentContent stays
            // unchanged and Navigated is not raised.
            _currentContent = viewModel;
            Navigated?.Invoke(this, viewModel);
        }
    }
}

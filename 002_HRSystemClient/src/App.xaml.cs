/*
 * Boots the WPF client. OnStartup hooks global exception logging, initializes the theme, font and
 * language managers, builds the dependency-injection container and publishes it through
 * AppExtensions. It then resolves MainWindow and awaits its view model's InitializeAsync while a
 * splash window is shown. Any startup failure is appended to a log file under the user's
 * application-data folder, shown in a message box, and ends the process with exit code 1. Services
 * are singletons sharing one HttpClient, while view models and windows are transient, so each
 * resolution gets a new instance, and OnExit disposes the container.
 */
using System.Windows;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Client.Views;
using HRSystem.Client.ViewModels.Notifications;
using System.IO;

namespace HRSystem.Client;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Holds the built container so OnExit can dispose it; it stays null if startup throws before
    /// the container is built, hence the null-conditional dispose.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// async void is required by the override; because the try encloses the await, exceptions
    /// thrown after it still reach the catch below instead of escaping to the dispatcher.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        // Registered first so that unhandled exceptions raised anywhere later in the application's
        // lifetime, including UI event handlers after startup, are logged.
        RegisterGlobalExceptionHandlers();

        try
        {
            base.OnStartup(e);

            // Initialize theme, font family, and font size managers
            ThemeManager.Initialize();
            FontFamilyManager.Initialize();
            FontSizeManager.Initialize();

            // Apply saved language
            try
            {
                // Any exception while reading or applying the saved language is swallowed, so
                // startup continues in the current language; a blank setting also leaves it
                // unchanged.
                var savedLang = HRSystem.Client.Properties.Settings.Default.Language;
                if (!string.IsNullOrWhiteSpace(savedLang))
                    LocalizationManager.SetLanguage(savedLang);
            }
            catch { }

            var services = new ServiceCollection();
            ConfigureServices(services);
            _serviceProvider = services.BuildServiceProvider();
            // Must run before any window or view model is resolved, since reading
            // AppExtensions.Services throws InvalidOperationException until this call.
            AppExtensions.SetServiceProvider(_serviceProvider);

            // The splash is shown before MainWindow is resolved so it stays visible through
            // construction and the awaited initialization.
            var splash = new SplashWindow();
            splash.Show();

            var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
            var mainViewModel = mainWindow.ViewModel;

            try
            {
                // The finally shows the main window even if InitializeAsync throws; the exception
                // still propagates to the outer catch, which reports it and shuts down.
                await mainViewModel.InitializeAsync();
            }
            finally
            {
                mainWindow.Show();
                mainWindow.Activate();
                splash.FadeOutAndClose();
            }
        }
        catch (Exception ex)
        {
            // Logs the full exception, stack trace included, before the modal box blocks; the box
            // shows only the filtered message chain built by FormatExceptionMessage.
            LogStartupFailure(ex);
            MessageBox.Show(
                $"Garrenia HR failed to start.{Environment.NewLine}{Environment.NewLine}{FormatExceptionMessage(ex)}",
                "Garrenia HR",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Shutdown(1);
        }
    }

    private static void RegisterGlobalExceptionHandlers()
    {
        // Covers exceptions on non-UI threads; these cannot be marked handled, so the process
        // still terminates after logging. Thrown objects that are not Exception instances are not
        // logged.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception exception)
            {
                LogStartupFailure(exception);
            }
        };

        // Marking the UI-thread exception handled keeps the application running after the user
        // dismisses the dialog; only the top-level message is shown, unlike the startup path's
        // inner-message chain.
        Current.DispatcherUnhandledException += (_, args) =>
        {
            LogStartupFailure(args.Exception);
            args.Handled = true;
            MessageBox.Show(
                $"An unexpected error occurred.{Environment.NewLine}{Environment.NewLine}{args.Exception.Message}",
                "Garrenia HR",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        };
    }

    /// <summary>
    /// Walks the InnerException chain from outer to inner, skipping blank messages and any message
    /// equal to the last one kept. Example: "Load failed" wrapping "Timeout" wrapping "Timeout"
    /// gives two lines, "Load failed" and "Timeout". A repeat separated by a different message is
    /// kept.
    /// </summary>
    private static string FormatExceptionMessage(Exception ex)
    {
        var messages = new List<string>();
        var current = ex;

        while (current != null)
        {
            if (!string.IsNullOrWhiteSpace(current.Message) &&
                (messages.Count == 0 || messages[^1] != current.Message))
            {
                messages.Add(current.Message);
            }

            current = current.InnerException;
        }

        return string.Join(Environment.NewLine, messages);
    }

    /// <summary>
    /// Serves both startup and runtime errors. Each entry carries a local-time timestamp and is
    /// followed by a blank line, and any I/O failure is swallowed so a logging error does not
    /// replace the error being reported.
    /// </summary>
    private static void LogStartupFailure(Exception ex)
    {
        try
        {
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HRSystem");
            Directory.CreateDirectory(root);
            var path = Path.Combine(root, "client-startup.log");
            File.AppendAllText(path, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Registration order is irrelevant because resolution is lazy; for example ITokenStorage is
    /// registered after the IApiClient factory that requests it.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddLogging();

        services.AddSingleton<AppConfiguration>();
        services.AddSingleton<IConnectionModeService, ConnectionModeService>();
        services.AddSingleton<HttpClient>(sp =>
        {
            AppConfiguration appConfiguration = sp.GetRequiredService<AppConfiguration>();
            Uri baseAddress;
            if (!Uri.TryCreate(appConfiguration.ApiBaseUrl.TrimEnd('/') + "/", UriKind.Absolute, out baseAddress))
                throw new InvalidOperationException("Invalid ApiBaseUrl in config: '" + appConfiguration.ApiBaseUrl + "'");
            return new HttpClient
            {
                BaseAddress = baseAddress,
                Timeout = TimeSpan.FromSeconds(30.0),
                DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
            };
        });
        services.AddSingleton<IApiConnectionService, ApiConnectionService>();
        services.AddSingleton<IStandaloneSetupClient, StandaloneSetupClient>();
        services.AddSingleton<IApiClient>(sp =>
        {
            var httpClient = sp.GetRequiredService<HttpClient>();
            var tokenStorage = sp.GetRequiredService<ITokenStorage>();
            var appConfiguration = sp.GetRequiredService<AppConfiguration>();
            return new ApiClient(httpClient, tokenStorage, appConfiguration);
        });
        services.AddSingleton<ITokenStorage, TokenStorage>();
        services.AddSingleton<ITenantService, TenantService>();

        services.AddSingleton<IAuthService, AuthService>();
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<ISessionManager, SessionManager>();
        services.AddSingleton<ICompanySetupService, CompanySetupService>();
        services.AddSingleton<IEmployeeService, EmployeeService>();
        services.AddSingleton<IRoleManagementService, RoleManagementService>();
        services.AddSingleton<IUserManagementService, UserManagementService>();
        services.AddSingleton<IDepartmentService, DepartmentService>();
        services.AddSingleton<IPositionService, PositionService>();
        services.AddSingleton<IFileUploadService, FileUploadService>();
        services.AddSingleton<IDocumentService, DocumentService>();
        services.AddSingleton<IPolicyService, PolicyService>();
        services.AddSingleton<IContractService, ContractService>();
        services.AddSingleton<IWorkShiftService, WorkShiftService>();
        services.AddSingleton<ICompanyTimeService, CompanyTimeService>();
        services.AddSingleton<IFileDialogService, FileDialogService>();
        services.AddSingleton<ICsvExportService, CsvExportService>();
        services.AddSingleton<IReportExportService, ReportExportService>();
        services.AddSingleton<IEmployeeProfileLogger, EmployeeProfileDebugLogger>();
        services.AddSingleton<IErrorDialogService, MessengerErrorDialogService>();
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<NotificationCenterViewModel>();
        services.AddSingleton<IAttendanceService, AttendanceService>();
        services.AddSingleton<ITimesheetService, TimesheetService>();
        services.AddSingleton<ILeaveService, LeaveService>();
        services.AddSingleton<IRecruitmentService, RecruitmentService>();
        services.AddSingleton<IEventService, EventService>();
        services.AddSingleton<IHolidayService, HolidayService>();
        services.AddSingleton<IPerformanceService, PerformanceService>();
        services.AddSingleton<IPayrollService, PayrollService>();
        services.AddSingleton<IDashboardService, DashboardService>();
        services.AddSingleton<INotificationInboxService, NotificationInboxService>();
        services.AddSingleton<IBackupClient, BackupClient>();

        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<IAuditLogService, AuditLogService>();
        services.AddSingleton<IMeService, MeService>();

        // Each resolution of a transient view model yields a new instance with its own state;
        // anything that must persist across instances belongs in the singleton services above.
        services.AddTransient<LoginViewModel>();
        services.AddTransient<MainViewModel>();
        services.AddTransient<ShellLoginViewModel>();
        services.AddTransient<CompanySetupViewModel>();
        services.AddTransient<StandaloneSetupViewModel>();
        services.AddTransient<ShellViewModel>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<ViewModels.Pages.EmployeeViewModel>();
        services.AddTransient<ViewModels.Pages.AttendanceViewModel>();
        services.AddTransient<ViewModels.Pages.LeavesViewModel>();
        services.AddTransient<ViewModels.Pages.RecruitmentViewModel>();
        services.AddTransient<ViewModels.Pages.PerformanceViewModel>();
        services.AddTransient<ViewModels.Pages.PayrollViewModel>();
        services.AddTransient<ViewModels.Pages.DocumentsViewModel>();
        services.AddTransient<ViewModels.Pages.RoleManagementViewModel>();
        services.AddTransient<ViewModels.Pages.CalendarViewModel>();
        services.AddTransient<ViewModels.Pages.CreateEventViewModel>();
        services.AddTransient<ViewModels.Pages.ReportsViewModel>();
        services.AddTransient<ViewModels.Pages.WorkShiftsViewModel>();
        services.AddTransient<ViewModels.Pages.NotificationsViewModel>();
        services.AddTransient<ViewModels.Pages.SettingsViewModel>();
        services.AddTransient<ViewModels.Pages.EmployeeProfileViewModel>();
        services.AddTransient<ViewModels.Pages.MyProfileViewModel>();
        services.AddTransient<ViewModels.Pages.Attendance.EmployeeAttendanceViewModel>();
        services.AddTransient<IPageNavigator, PageNavigator>();
        services.AddTransient<ViewModels.Pages.WizardSteps.Step1ViewModel>();
        services.AddTransient<ViewModels.Pages.WizardSteps.Step2ViewModel>();
        services.AddTransient<ViewModels.Pages.WizardSteps.Step3ViewModel>();
        services.AddTransient<ViewModels.Pages.WizardSteps.Step4ViewModel>();

        services.AddTransient<LoginWindow>();
        // Transient, but OnStartup resolves it once; the ViewModel it exposes is the one
        // initialized there.
        services.AddTransient<MainWindow>();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the container also disposes the disposable singletons it created, including
        // the shared HttpClient.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }
}

/// <summary>
/// Static holder of the container; Services throws InvalidOperationException until
/// SetServiceProvider has run.
/// </summary>
public static class AppExtensions
{
    private static IServiceProvider? _services;

    public static IServiceProvider Services => _services ?? throw new InvalidOperationException("ServiceProvider not initialized");

    internal static void SetServiceProvider(IServiceProvider serviceProvider)
    {
        // Rejects null; a later call replaces the stored provider.
        _services = serviceProvider ?? throw new ArgumentNullException("serviceProvider");
    }
}

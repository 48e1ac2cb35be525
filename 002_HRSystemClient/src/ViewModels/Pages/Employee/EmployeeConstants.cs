/*
 * Holds the employee directory page size of 5 rows per page.
 */
namespace HRSystem.Client.ViewModels.Pages.Employee;

public static class EmployeeConstants
{
    public const int DirectoryPageSize = 5;
}

namespace HRSystem.Client.ViewModels.Pages.Employee;

/// <summary>Picks a department card's icon colours from its name, the same pair for the same name.</summary>
public static class EmployeeDepartmentIcons
{
    private const string BuildingIcon = "M3,21 V5 L12,2 L21,5 V21 Z M7,8 H10 V11 H7 Z M14,8 H17 V11 H14 Z M7,14 H10 V17 H7 Z M14,14 H17 V17 H14 Z";

    private static readonly (string Bg, string Fg)[] Palette =
    [
        ("#E0F2FE", "#0284C7"), ("#DCFCE7", "#16A34A"), ("#FEF3C7", "#D97706"),
        ("#F3E8FF", "#9333EA"), ("#FFE4E6", "#E11D48"), ("#E0E7FF", "#4F46E5")
    ];

    public static (string Bg, string Fg, string Icon) Resolve(string? name)
    {
        var (bg, fg) = Palette[(name ?? string.Empty).Sum(c => c) % Palette.Length];
        return (bg, fg, BuildingIcon);
    }
}

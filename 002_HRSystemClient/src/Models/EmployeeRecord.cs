using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace HRSystem.Client.Models;

/// <summary>
/// View-model record for a single employee row in the directory.
/// </summary>
/// <remarks>
/// Storage stays in the original English sentinels (<c>"Active"</c>, <c>"Full-time"</c>).
/// The two <c>*Display</c> projections step the value through the active locale at read time;
/// <see cref="RaiseLocalizedChanged"/> lets bound cells re-read them after a language switch.
/// </remarks>
public class EmployeeRecord : INotifyPropertyChanged
{
    // Stable GUID assigned by the backend.
    public Guid Id { get; init; }

    // Canonical English sentinels — refer to these in business logic and filters.
    public required string Status { get; init; }
    public required string EmploymentType { get; init; }

    // Optional path to the employee's profile photo. Null falls back to the initials badge.
    public string? PhotoPath { get; init; }

    /// <summary>
    /// Both null and empty paths fall back to the initials badge.
    /// </summary>
    public bool HasPhoto => !string.IsNullOrEmpty(PhotoPath);

    public required string Name { get; init; }
    public required string Email { get; init; }
    public required string EmployeeId { get; init; }
    public required string Department { get; init; }
    public required string JobTitle { get; init; }

    // ── Locale-resolved display strings ───────────────────────────────────────
    // Status / Employment Type are stored as English sentinels (so business logic can
    // filter / branch on them) but the directory UI wants them in the active locale.
    // These projections re-read on every access.

    /// <summary>
    /// Localized display form of <see cref="Status"/>, looked up per current culture.
    /// Falls back to the raw English sentinel if the culture doesn't carry the key.
    /// </summary>
    public string StatusDisplay => Localize(Status, StatusKeys);

    /// <summary>Same projection for the Employment Type field — see <see cref="StatusDisplay"/>.</summary>
    public string EmploymentTypeDisplay => Localize(EmploymentType, EmploymentTypeKeys);

    /// <summary>
    /// This event is raised only by RaiseLocalizedChanged.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Fires <c>PropertyChanged</c> for both <see cref="StatusDisplay"/> and
    /// <see cref="EmploymentTypeDisplay"/> so any already-bound cell re-reads its
    /// projection after the active culture changes.
    /// </summary>
    public void RaiseLocalizedChanged()
    {
        // Only the two display projections are announced. The other properties are init-only and
        // never change after construction.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusDisplay)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EmploymentTypeDisplay)));
    }

    /// <summary>
    /// The key lookup is case-sensitive ordinal. A value that is not listed, or a missing resource,
    /// returns the canonical English text unchanged.
    /// </summary>
    private static string Localize(string canonical, Dictionary<string, string> keys)
    {
        if (keys.TryGetValue(canonical, out var key)
            && System.Windows.Application.Current?.Resources[key] is string localized)
            return localized;
        return canonical;
    }

    /// <summary>
    /// Initials shown inside the round avatar badge. Uses the first letter of each of up to
    /// two name parts (first + last) — mirrors the standard "JD" monogram treatment from
    /// most HR directories.
    /// </summary>
    public string Initials
    {
        get
        {
            // Splits on single spaces and drops empty parts. "  Jane  Doe " gives "JD". "Mary Ann
            // Lee" uses the first two parts, giving "MA". A name that is empty or only spaces
            // gives "?". ToUpper uses the current culture.
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
                return $"{parts[0][0]}{parts[1][0]}".ToUpper();
            return parts.Length == 1 ? parts[0][0].ToString().ToUpper() : "?";
        }
    }

    /// <summary>
    /// Keys must match the stored Status text exactly, including case and spaces, e.g. "On Leave".
    /// </summary>
    private static readonly Dictionary<string, string> StatusKeys = new()
    {
        ["Active"]     = "Status_Active",
        ["Probation"]  = "Status_Probation",
        ["On Leave"]   = "Status_OnLeave",
        ["Suspended"]  = "Status_Suspended",
        ["Terminated"] = "Status_Terminated",
        ["Resigned"]   = "Status_Resigned",
    };

    private static readonly Dictionary<string, string> EmploymentTypeKeys = new()
    {
        ["Full-time"]  = "EmpType_FullTime",
        ["Part-time"]  = "EmpType_PartTime",
        ["Contract"]   = "EmpType_Contract",
        ["Internship"] = "EmpType_Internship",
        ["Freelance"]  = "EmpType_Freelance",
        ["Remote"]     = "EmpType_Remote",
    };
}

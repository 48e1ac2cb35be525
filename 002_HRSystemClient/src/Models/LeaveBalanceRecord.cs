/*
 * Immutable record of one person's leave balance, with photo-or-initials fields for display.
 */
using System.Runtime.CompilerServices;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Models;

/// <summary>
/// Counts are plain integers that the record itself never checks against each other.
/// </summary>
public record LeaveBalanceRecord(
    string Name,
    string JobTitle,
    string PhotoPath,
    string Initials,
    bool HasPhoto,
    int TotalEntitled,
    int Used,
    int Remaining,
    int CarriedOver,
    int Unapproved);

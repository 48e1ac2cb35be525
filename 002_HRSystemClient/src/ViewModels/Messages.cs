/*
 * Immutable value records carrying the fields for an error dialog and a toast notification.
 */
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using System;

namespace HRSystem.Client.ViewModels;

public record ShowErrorDialogMessage(string Title, string Message);
/// <summary>
/// NavigateToPageKey is nullable, so a toast may carry no page key.
/// </summary>
public record ShowToastMessage(NotificationKind Kind, string Title, string Message, PageKey? NavigateToPageKey, TimeSpan Duration);

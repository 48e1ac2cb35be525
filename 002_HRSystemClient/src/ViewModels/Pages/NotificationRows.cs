using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>One notification of the inbox, with its icon, texts and the actions it offers.</summary>
public partial class NotificationItem : ObservableObject
{
    public string Id { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public string TimeAgo { get; init; } = string.Empty;
    public string DateGroup { get; init; } = string.Empty;
    public DateTime GroupDate { get; init; }
    public string IconBg { get; init; } = string.Empty;
    public string IconColor { get; init; } = string.Empty;
    public string IconPath { get; init; } = string.Empty;
    public double IconWidth { get; init; }
    public double IconHeight { get; init; }
    public bool IsSystemUpdate { get; init; }
    public string? ActionUrl { get; init; }
    public ObservableCollection<NotifAction> Actions { get; init; } = [];

    [ObservableProperty] private bool _isUnread;
    [ObservableProperty] private bool _isHidden;
}

/// <summary>The notifications of one day, with how many of them are unread.</summary>
public record NotificationGroup(string DateLabel, int NewCount, ObservableCollection<NotificationItem> Items);

/// <summary>A button on a notification: what it does, to which notification, and where it leads.</summary>
public record NotifAction(string Label, NotifActionType ActionType, string NotificationId, string? ActionUrl = null);

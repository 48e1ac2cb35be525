/*
 * Runs an action on the UI thread: it runs inline when there is no application dispatcher or the
 * caller is already on it, and otherwise it is queued and awaited.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace HRSystem.Client.Utilities;

/// <summary>
/// Marshals work onto the WPF dispatcher.
/// </summary>
public static class UiThreadHelper
{
    public static async Task RunOnUiAsync(Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            action();
            return;
        }

        // Running inline on the dispatcher thread avoids queueing work behind itself.
        if (dispatcher.CheckAccess())
            action();
        else
            await dispatcher.InvokeAsync(action, DispatcherPriority.Normal);
    }
}

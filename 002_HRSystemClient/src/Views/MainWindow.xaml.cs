/*
 * Main window that hands exit decisions to its view model: a close attempt is cancelled and a
 * confirmation requested, and the window only closes after ExitConfirmed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views;

public partial class MainWindow : Window
{
    private bool _userConfirmedExit;

    public MainViewModel ViewModel { get; }

    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;
        Closing += OnClosing;
        ViewModel.ExitConfirmed += OnExitConfirmed;
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        if (_userConfirmedExit)
            return;

        e.Cancel = true;
        ViewModel.RequestExitConfirmation();
    }

    private void OnExitConfirmed(object? sender, EventArgs e)
    {
        // Set before Close so the OnClosing call that Close triggers lets this close go through.
        _userConfirmedExit = true;
        Close();
    }
}

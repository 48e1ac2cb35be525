using System.Windows;
using System.Windows.Controls;

namespace HRSystem.Client.ViewModels.Pages.WizardSteps;

/// <summary>
/// Pdf is the zero value, so an unset file type reads as Pdf.
/// </summary>
public enum DocFileType { Pdf, Image, Other }

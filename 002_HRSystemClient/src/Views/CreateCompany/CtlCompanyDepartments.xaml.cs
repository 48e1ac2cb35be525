/*
 * Keeps a rich text box's plain text and the view model's DepartmentDescription in step in both
 * directions, and moves keyboard focus for a few buttons. When DataContext changes, the control
 * detaches from the old CompanySetupViewModel, attaches to the new one and loads its description
 * into the document. Edits in the box are pushed to the view model as flattened text, and outside
 * changes to the property rebuild the document as one paragraph. _syncingDescription is raised
 * around each write so the echo event from the other side is ignored instead of looping.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using HRSystem.Client.ViewModels;

namespace HRSystem.Client.Views.CreateCompany;

/// <summary>
/// Interaction logic for CtlCompanyDepartments.xaml
/// </summary>
public partial class CtlCompanyDepartments : UserControl
{
    /// <summary>
    /// True only while one side is being written from the other; both handlers return early when it
    /// is set, which breaks the TextChanged, property set, PropertyChanged, document rebuild loop.
    /// </summary>
    private bool _syncingDescription;
    /// <summary>
    /// Kept so the handler can be detached from this view model when DataContext changes, otherwise
    /// the old view model would keep calling into this control.
    /// </summary>
    private CompanySetupViewModel? _vm;

    public CtlCompanyDepartments()
    {
        InitializeComponent();

        DescriptionRtb.TextChanged += DescriptionRtb_TextChanged;

        HeadPickerPopup.Opened += (_, _) => HeadSearchBox.Focus();

        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_vm is not null)
        {
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // A DataContext of any other type leaves _vm null, which turns off both directions of
        // syncing.
        _vm = DataContext as CompanySetupViewModel;

        if (_vm is not null)
        {
            _vm.PropertyChanged += OnViewModelPropertyChanged;
            SetDocumentText(_vm.DepartmentDescription);
        }
    }

    private void DescriptionRtb_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_syncingDescription || _vm is null)
        {
            return;
        }

        // Text over the whole document ends with a paragraph break, so trailing CR/LF are trimmed;
        // e.g. one paragraph "Sales" reads as "Sales\r\n" and is stored as "Sales". Trailing blank
        // lines typed by the user are dropped the same way.
        var text = new System.Windows.Documents.TextRange(
                DescriptionRtb.Document.ContentStart,
                DescriptionRtb.Document.ContentEnd)
            .Text
            .TrimEnd('\r', '\n');

        _syncingDescription = true;
        _vm.DepartmentDescription = text;
        _syncingDescription = false;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(CompanySetupViewModel.DepartmentDescription) || _syncingDescription)
        {
            return;
        }

        // Every block is replaced, so caret position and any formatting in the box are reset.
        SetDocumentText(_vm?.DepartmentDescription ?? string.Empty);
    }

    private void SetDocumentText(string text)
    {
        // Clearing and adding blocks raises TextChanged; the flag makes that handler ignore it, so
        // the same text is not written back to the view model.
        _syncingDescription = true;
        DescriptionRtb.Document.Blocks.Clear();

        // Null or empty text leaves the document with no blocks at all.
        if (!string.IsNullOrEmpty(text))
        {
            DescriptionRtb.Document.Blocks.Add(
                new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(text)));
        }

        _syncingDescription = false;
    }

    private void AddAnother_Click(object sender, RoutedEventArgs e)
    {
        FormSectionGrid.BringIntoView();
    }

    private void StartNewDept_Click(object sender, RoutedEventArgs e)
    {
        FocusWhenReady(DepartmentNameBox);
    }

    private void AddEmployeeLink_Click(object sender, RoutedEventArgs e)
    {
        FocusWhenReady(NewEmployeeNameBox);
    }

    private void FocusWhenReady(Control target)
    {
        // Deferred at Input priority so it runs after work queued at higher priority, such as
        // binding and rendering, instead of inside the click handler.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            target.Focus();
            // Focus sets logical focus; Keyboard.Focus also asks for keyboard focus explicitly.
            Keyboard.Focus(target);
        }), DispatcherPriority.Input);
    }
}
